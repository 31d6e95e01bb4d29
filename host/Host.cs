// The player's part: starts the game scene and drives it (frames, taps, touches, clicks) and reports what the screen shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using OBTETEC;
using OBTETEC.Charms;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameHost
{
    public static class Host
    {
        // Fresh engine, the game's scene "game" loaded and its first frames run.
        public static void Start(int frames = 60)
        {
            Engine.Reset();
            Engine.SceneBuilder = Scene.Build;
            Engine.PrefabProvider = Prefabs.Provide;
            if (!UnityEngine.SceneManagement.SceneManager.SceneNames.Contains("game"))
            {
                UnityEngine.SceneManagement.SceneManager.SceneNames.Add("game");
            }
            GameServers.Servers.StartAll();
            Engine.LoadScene("game");
            Engine.Run(1 + frames);
        }

        public static string Run(string line)
        {
            string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#"))
            {
                return "";
            }
            switch (a[0])
            {
                case "frames": Engine.Run(int.Parse(a[1])); return "";
                case "wait": Engine.RunSeconds((float)Arg(a[1], typeof(float))); return "";
                case "tap": return Tap(int.Parse(a[1]), int.Parse(a[2]));
                case "key": Input.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); Engine.Frame(); return "";
                case "touch": Touch(new Vector3((float)Arg(a[1], typeof(float)), (float)Arg(a[2], typeof(float)), 0f)); return "";
                case "drag": Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), a.Length > 5 ? int.Parse(a[5]) : 10, a.Length > 6 ? int.Parse(a[6]) : 0); return "";
                case "click": return Click(line.Substring(line.IndexOf("click") + 5));
                case "show": return Show();
                case "account": Environment.SetEnvironmentVariable("FB_ACCOUNT_FILE", a.Length > 1 ? a[1] : null); return "";
            }
            return "unknown command: " + line + "\n";
        }

        // A press and release on a board cell (column, row), through the mouse as LevelManager reads it.
        public static string Tap(int column, int row)
        {
            LevelManager level = LevelManager.Instance;
            if (level == null || level.Board == null || !level.Board.GetSpace(column, row, out BlockSpace space))
            {
                return "no board cell " + column + " " + row + "\n";
            }
            Touch(Camera.main.WorldToScreenPoint(level.gameField.TransformPoint(BlockSpace.BoardCoordsToLocalPos(column, row))));
            return "";
        }

        public static void Touch(Vector3 screen)
        {
            Input.SetMouse(screen, true);
            Input.SetTouches(new UnityEngine.Touch { position = screen, phase = TouchPhase.Began });
            Engine.Frame();
            Input.SetMouse(screen, false);
            Input.SetTouches(new UnityEngine.Touch { position = screen, phase = TouchPhase.Ended });
            Engine.Frame();
        }

        // A finger pressed at one screen point, held there for some frames, moved to another over some frames and lifted;
        // the top menu, when it handles drags, gets the pointer's drag events (there is no raycast).
        public static void Drag(Vector2 from, Vector2 to, int frames, int hold = 0)
        {
            Menu top = MenuManager.Instance?.GetOnTopMenu();
            GameObject ui = top is IDragHandler ? top.gameObject : null;
            if (ui != null)
            {
                ExecuteEvents.PointerDown(ui, from);
            }
            Vector2 p = from;
            for (int i = 0; i <= hold + frames + 1; i++)
            {
                Vector2 next = from + (to - from) * Mathf.Clamp01((float)(i - hold) / frames);
                if (ui != null && i > 0 && i <= hold + frames)
                {
                    ExecuteEvents.DragTo(next);
                }
                Input.SetMouse(next, i <= hold + frames);
                Input.SetTouches(new UnityEngine.Touch { position = next, deltaPosition = next - p, phase = i == 0 ? TouchPhase.Began : i > hold + frames ? TouchPhase.Ended : TouchPhase.Moved });
                p = next;
                Engine.Frame();
            }
            if (ui != null)
            {
                ExecuteEvents.PointerUp();
            }
        }

        static float F(string s)
        {
            return (float)Arg(s, typeof(float));
        }

        // "Component.Method [args]" calls that method on the scene's component (as a scene's OnClick would); a name clicks
        // that object's button or click handler (NAME#k: the k-th active object of that name).
        public static string Click(string target)
        {
            target = target.Trim();
            string[] a = target.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            int dot = a[0].LastIndexOf('.');
            if (dot > 0)
            {
                string type = a[0].Substring(0, dot), method = a[0].Substring(dot + 1);
                Component c = All<MonoBehaviour>().OrderBy(m => m.gameObject.activeInHierarchy ? 0 : 1)
                    .FirstOrDefault(m => m.GetType().Name == type || m.GetType().FullName == type);
                MethodInfo mi = c?.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == method && m.GetParameters().Length >= a.Length - 1 && m.GetParameters().Skip(a.Length - 1).All(p => p.HasDefaultValue));
                if (mi == null)
                {
                    return "no " + a[0] + " taking " + (a.Length - 1) + " argument(s)\n";
                }
                ParameterInfo[] ps = mi.GetParameters();
                try
                {
                    mi.Invoke(c, ps.Select((p, i) => i + 1 < a.Length ? Arg(a[i + 1], p.ParameterType) : p.DefaultValue).ToArray());
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return "";
            }
            string[] nk = target.Split('#');
            GameObject go = All<Transform>().Where(t => t.gameObject.activeInHierarchy && (t.name == nk[0] || Path(t).EndsWith("/" + nk[0])))
                .Select(t => t.gameObject).Skip(nk.Length > 1 ? int.Parse(nk[1]) - 1 : 0).FirstOrDefault();
            if (go == null)
            {
                return "no active object " + target + "\n";
            }
            return ExecuteEvents.Click(go) ? "" : "nothing to click on " + target + "\n";
        }

        static object Arg(string s, Type t)
        {
            return t.IsEnum ? Enum.Parse(t, s, true) : Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string Show()
        {
            var s = new StringBuilder();
            s.AppendLine("state: " + GameLoop.State + "  scene: " + Engine.ActiveSceneName + "  frame: " + Time.frameCount + "  time: " + Time.time.ToString("0.00")
                + "  input: " + (MonoBehaviourSingleton<TouchLockSingletonAdapter>.Instance?.TouchLock?.IsLocked == true ? "locked" : "free"));
            MenuManager menus = MenuManager.Instance;
            if (menus != null)
            {
                s.AppendLine("menus open: " + Names(Get(menus, "m_openedMenus")) + "  queued: " + Names(Get(menus, "m_comingMenus")));
            }
            var tiles = All<ShopBuyableTile>().Where(t => t.isActiveAndEnabled && t.Data != null).OrderBy(t => t.transform.GetSiblingIndex());
            if (tiles.Any())
            {
                s.AppendLine("shop tiles: " + string.Join(", ", tiles.Select(t => t.Data.ProductId + " " + t.Data.LocalizedPrice)));
            }
            var boosts = Enum.GetValues(typeof(BoostType)).Cast<BoostType>().Where(b => GameData.GetBoosterCount(b) > 0).Select(b => b + ":" + GameData.GetBoosterCount(b));
            s.AppendLine("hud: lives " + Counter("Lifes") + "  coins " + Counter("Coins") + "  stars " + StarBar() + (boosts.Any() ? "  boosters " + string.Join(" ", boosts) : "") + HudGame());
            s.Append(Options());
            s.Append(EquippedCharm());
            s.Append(Map());
            s.Append(CatSelector());
            s.Append(ChallengeMap());
            s.Append(Board());
            s.AppendLine("texts:");
            foreach (Text t in All<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text) && t.GetComponentInParent<WorldMap>() == null))
            {
                s.AppendLine("  " + Path(t.transform) + ": " + t.text.Replace("\n", " | "));
            }
            return s.ToString();
        }

        static string HudGame()
        {
            LevelManager level = LevelManager.Instance;
            if (level == null || level.CurrentLevel == null || GameLoop.State == GameState.Map)
            {
                return "";
            }
            string goals = string.Join(" ", LevelManager.GoalManager.GetGoalsCounts().Select(g => g.Key + ":" + g.Value));
            return "  level " + level.CurrentLevelNumber + "  moves " + level.RemainingMoves + "  score " + LevelManager.Score
                + "  star bar " + level.progressBar.GetComponent<Image>().fillAmount.ToString("0.00") + "  goals " + goals;
        }

        // The volumes applied, the language, the device's notification switch and the notifications it has scheduled.
        static string Options()
        {
            UTNotifications.Manager device = UTNotifications.Manager.Instance;
            return "settings: sound " + All<SFXManager>().FirstOrDefault()?.Volume + "  music " + All<MusicManager>().FirstOrDefault()?.Volume
                + "  language " + I2.Loc.LocalizationManager.CurrentLanguage + "  notifications " + (device.NotificationsEnabled() ? "on" : "off") + "\n"
                + string.Concat(device.ScheduledNotifications.OrderBy(n => n.TriggerTime).Select(n => "  notification " + n.Id + " at " + n.TriggerTime.ToString("yyyy-MM-dd HH:mm") + ": " + n.Text + "\n"));
        }

        // The equipped charm and, in a level, its meter: blocks of the goal colour popped of those needed.
        static string EquippedCharm()
        {
            CharmManager charms = UnityEngine.Object.FindObjectOfType<Zenject.SceneContext>()?.Container.Resolve<CharmManager>();
            CharmView view = All<CharmView>().FirstOrDefault();
            Charm c = charms?.Equipped;
            return charms == null ? "" : "charm: " + (c == null ? "none" : c.GetName() + " (level " + c.GetLevel() + ", " + c.DuplicateCount + " duplicates)")
                + (view != null && view.isActiveAndEnabled ? "  meter " + view.Progression.text + " " + Get(charms, "_goalType") : "") + "\n";
        }

        static string StarBar()
        {
            StarBarView bar = All<StarBarView>().FirstOrDefault();
            return bar == null ? "-" : bar.isActiveAndEnabled ? bar.ProgressText.text : "(hidden)";
        }

        static string Map()
        {
            LevelsMap map = LevelsMap.Instance;
            if (map == null || !map.isActiveAndEnabled)
            {
                return "";
            }
            var loaded = (IDictionary)Get(map, "m_LoadedLevels");
            var near = loaded.Values.Cast<MapLevel>().Where(l => Math.Abs(l.Index - map.CharacterLevelIndex) <= 4).OrderBy(l => l.Index);
            var numbers = loaded.Values.Cast<MapLevel>().Select(l => l.Number).ToList();
            MapLevel centre = loaded.Values.Cast<MapLevel>().OrderBy(l => Math.Abs(l.transform.position.y)).FirstOrDefault();
            return "map: cat (skin " + GameData.GetSkin() + " " + GameData.GetSkinType() + ") at level " + (map.CharacterLevelIndex + 1) + " of " + map.MaxLevel
                + (centre == null ? "" : "; level " + centre.Number + " at the centre")
                + (numbers.Count == 0 ? "; no level loaded" : "; levels " + numbers.Min() + "-" + numbers.Max() + " loaded") + "; near the cat: "
                + string.Join(" ", near.Select(l => l.Number + (l.IsLocked ? "(locked)" : "(open" + (l.StarCount > 0 ? "," + l.StarCount + "*" : "") + ")")
                    + (l.Index == map.CharacterLevelIndex ? "<cat" : "")))
                + string.Concat(loaded.Values.Cast<MapLevel>().Where(l => l.IsMemoryMode).Select(l => "; memory level " + l.Number)) + "\n";
        }

        // The carousel's skins left to right (P: premium, *: the selected one, the one in the middle in brackets).
        static string CatSelector()
        {
            CatSelectorMenu menu = MenuManager.Instance?.GetMenu<CatSelectorMenu>();
            if (menu == null || !menu.isActiveAndEnabled)
            {
                return "";
            }
            return "cat selector: " + string.Join(" ", menu.m_PreviewCatWrappers.Where(c => c.gameObject.activeSelf).OrderBy(c => c.transform.position.x).Select(c =>
            {
                string t = (c.SkinType == SkinType.Premium ? "P" : "") + c.SkinIndex + (c.GetCatIndex() == menu.m_SelectedCatIndex ? "*" : "")
                    + (c.SkinType == SkinType.Normal && !GameData.IsWorldUnlocked(c.SkinIndex) ? "(locked)" : "");
                return Math.Abs(c.transform.position.x) < 0.2f ? "[" + t + "]" : t;
            })) + (menu.IsPetting ? "; petting" : "") + "\n";
        }

        static string ChallengeMap()
        {
            ChallengeManager cm = All<ChallengeManager>().FirstOrDefault();
            if (cm == null || !cm.IsPlayerOnChallengeMap() || GameLoop.State != GameState.Map)
            {
                return "";
            }
            return "challenge map: " + string.Join(" ", All<ChallengeLevel>().Where(l => l.gameObject.activeInHierarchy && l.DisplayedIndex > 0).OrderBy(l => l.DisplayedIndex)
                .Select(l => l.DisplayedIndex + "(level " + Get(l, "m_index") + ", " + Get(l, "m_State") + ")")) + "\n";
        }

        static string Board()
        {
            LevelManager level = LevelManager.Instance;
            Board board = level == null ? null : level.Board;
            if (board == null || !level.gameField.gameObject.activeInHierarchy || board.CurrentLevel == null)
            {
                return "";
            }
            var s = new StringBuilder("board (column across, row down):\n");
            for (int r = 0; r < board.RowCount; r++)
            {
                for (int c = 0; c < board.ColumnCount; c++)
                {
                    string token = !board.GetSpace(c, r, out BlockSpace sp) ? "" : sp.Content == null ? "." : Token(sp.Content);
                    s.Append(token.PadRight(5));
                }
                s.AppendLine();
            }
            return s.ToString();
        }

        static string Token(Block b)
        {
            string t = b.BlockType.ToString();
            t = Array.IndexOf(new[] { "Yellow", "Red", "Blue", "Green", "Purple", "Orange" }, t) >= 0 ? t.Substring(0, 1) : t.Length > 4 ? t.Substring(0, 4) : t;
            t = b.PotentialBooster != PowerupType.None ? t + "~" + b.PotentialBooster.ToString().Substring(0, 1) : t;
            return b.Effect != BlockEffect.None ? t + "+" : t;
        }

        // What a HUD counter (Counter_ named Lifes, Coins, Score or Level) shows.
        public static string Counter(string name)
        {
            Text t = All<Text>().FirstOrDefault(x => x.name == name && x.GetComponent<Counter_>() != null);
            return t == null ? "-" : t.gameObject.activeInHierarchy ? t.text : "(hidden)";
        }

        static string Names(object list)
        {
            var names = ((IEnumerable)list).Cast<Menu>().Select(m => m.GetType().Name).ToList();
            return names.Count == 0 ? "none" : string.Join(", ", names);
        }

        static object Get(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        static IEnumerable<T> All<T>() where T : Component
        {
            return UnityEngine.Object.FindObjectsOfType<T>(true);
        }

        static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }
    }
}
