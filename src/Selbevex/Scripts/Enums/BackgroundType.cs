/*
 * Backgrounds to unlock and equip; values are used as shop item ids.
 */
namespace Selbevex.Scripts.Enums
{
    public enum BackgroundType
    {
        Default,
        Crimson,
        Emerald
    }
}
