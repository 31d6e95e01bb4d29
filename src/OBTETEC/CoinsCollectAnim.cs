/*
 * Plays a coin-collect effect. LaunchEffect scatters up to twelve pooled coin objects from a point
 * with random velocities, and a coroutine steers each coin toward the anchor. On arrival, a coin
 * is hidden, gold dust plays at the anchor, the counter frame punches, and the coin's share is
 * removed from the pending negative coins. Start must build the pool first, and launches are
 * ignored while one is running.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenject;

namespace OBTETEC
{
    public class CoinsCollectAnim : MonoBehaviour
    {
        #region Members
        [Inject(Id = "Coins")]
        private CanvasLayerModifier i_CoinsDisplayModifier = null;

        [Inject]
        private FXManager _fxManager = null;

        const float MinRadius = 1.8f;
        const float MaxRadius = 3.5f;
        const int CoinCount = 12;

        public GameObject CoinPrefab;
        public GameObject CoinAnchor;

        struct CoinData
        {
            public float delay;
            public Transform t;
            public Vector3 veloc;
            public Vector3 accel;
            public int amount;
            public bool dead;
        }
        CoinData[] Coins;

        /// <summary>
        /// Start sets this as the initial downward pull given to each coin.
        /// </summary>
        Vector3 g;
        bool IsRunning;
        #endregion

        #region Custom methods
        public void LaunchEffect(Vector2 center, int amount, float delay, int coinCount, float _Angle)
        {
            // Calls made during a run are dropped, not queued.
            if (IsRunning == true)
            {
                return;
            }

            i_CoinsDisplayModifier.UpdateLayer(2, "CanvasGlobal");
            
            IsRunning = true;

            Vector3 center3 = new Vector3(center.x, center.y, 0);

            coinCount = Mathf.Clamp(coinCount, 0, CoinCount);

            for (int i = 0; i < coinCount; i++)
            {
                Coins[i].dead = false;
                // Integer division: 100 over 12 coins gives 8 each, 96 in total.
                Coins[i].amount = amount / coinCount;
                // The stagger grows with the count: 12 coins allow delays up to 0.2 s.
                Coins[i].delay = Random.Range(0, 0.1f + (1f / 120) * coinCount);

                // An _Angle of -1 picks a random direction for each coin; any other value sends
                // all coins the same way.
                float angle = (_Angle != -1) ? _Angle : Random.value * Mathf.PI * 2;
                float r = Random.Range(MinRadius, MaxRadius);
                Coins[i].accel = g;
                // The vertical part is scaled and shifted up by 0.8, so most random directions
                // launch upward, and speed scales with the random radius.
                Coins[i].veloc = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle) * 1.2f + 0.8f) * r * 2.5f;

                Coins[i].t.position = center3;

                Vector3 t_CoinsPos = Coins[i].t.localPosition;

                // Placed at the world-space center, then flattened to z 0 in local space.
                t_CoinsPos.z = 0;

                Coins[i].t.localPosition = t_CoinsPos;
                Coins[i].t.localScale = CoinPrefab.transform.localScale * 0.4f;

                Coins[i].t.gameObject.SetActive(true);
            }

            StopAllCoroutines();

            StartCoroutine(FlyCoinsToAnchor(coinCount, i_CoinsDisplayModifier.transform.Find("id:frame")));
        }
        IEnumerator FlyCoinsToAnchor(int coinCount, Transform targetFrame)
        {
            int coinsCount = coinCount;

            float time = Time.time;

            // The target is in this object's local space, matching the coins' localPosition
            // updates.
            Vector3 target = transform.InverseTransformPoint(CoinAnchor.transform.position);

            Vector3 targetFrameInitScale = targetFrame.localScale;

            targetFrame.DOScale(targetFrameInitScale * 1.25f, 0.1f);

            while (coinsCount > 0)
            {
                float dt = Time.time - time;

                for (int i = 0; i < coinCount; i++)
                {
                    if (dt < Coins[i].delay || Coins[i].dead)
                        continue;

                    Vector2 disp = target - Coins[i].t.localPosition;

                    Coins[i].t.localScale = Vector3.Lerp(Coins[i].t.localScale, CoinPrefab.transform.localScale, 0.05f);

                    // Acceleration eases toward a capped pull at the target and velocity loses a
                    // share each frame; the stronger pulls of 40 and 180 units below bend each
                    // coin into a homing curve.
                    Coins[i].accel = Vector3.Lerp(Coins[i].accel, Vector3.ClampMagnitude(disp, 1) * 10, 0.01f);
                    Coins[i].accel -= (Coins[i].accel * 0.05f) * Time.deltaTime;

                    Coins[i].veloc -= (Coins[i].veloc * 3) * Time.deltaTime;
                    Coins[i].veloc += Coins[i].accel * Time.deltaTime;
                    Coins[i].t.localPosition += Coins[i].veloc * Time.deltaTime;
                    Coins[i].accel += ((Vector3.ClampMagnitude(disp, 1) * 40) - Coins[i].accel) * 0.26f * Time.deltaTime;
                    Coins[i].veloc += ((Vector3.ClampMagnitude(disp, 1) * 180) - Coins[i].veloc) * 0.18f * Time.deltaTime;

                    // Arrival is judged on y alone: the coin counts as arrived once the target is
                    // less than 0.5 units above it.
                    if (disp.y < 0.5f)
                    {
                        // Completes any running frame tween first so punches do not stack.
                        targetFrame.DOKill(true);
                        float rotValue = Random.Range(7f, 15f) * (Random.value > 0.5 ? 1 : -1);
                        targetFrame.DOPunchRotation(Vector3.forward * rotValue, 0.1f, 10, 1f);

                        PooledObject anim = _fxManager.Play(FX.GoldDust, CoinAnchor.transform.position);
                        anim.transform.SetParent(CoinAnchor.transform);

                        Coins[i].t.gameObject.SetActive(false);

                        InitScript.Instance.DecreaseNegativeCoins(Coins[i].amount);

                        Coins[i].dead = true;
                        coinsCount--;
                    }
                }
                yield return null;
            }

            // Runs after every launched coin has arrived, or at once if coinCount was 0.
            InitScript.Instance.ResetNegativeCoins();

            targetFrame.DOScale(targetFrameInitScale, 0.2f);

            IsRunning = false;
        }
        void Start()
        {
            Coins = new CoinData[CoinCount];
            for (int i = 0; i < CoinCount; i++)
            {
                Coins[i].t = Instantiate(CoinPrefab, transform).transform;
                Coins[i].t.gameObject.SetActive(false);
            }

            g = Vector3.down * 45;
        }
        #endregion
    }
}
