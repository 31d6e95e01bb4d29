/// <summary>
/// Tags where an item came from, such as a shop, a chest, a pack or none.
/// </summary>
public enum ItemSource
{
    none, FTUE, coinShop, lifeShop, mapChest, questChest, challengeChest, promocodeChest, welcomePackageChest, halloweenPackageChest, christmasPackageChest, facebookConnectionReward, gagaPack, mustachePack, kittenPack, furryPack, fatcatPack
}
