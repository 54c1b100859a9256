/*
 * Ship variants; Default is zero, so an unset field reads Default.
 */
namespace Selbevex.Scripts.Enums
{
    public enum ShipType
    {
        Default,
        Dart,
        Falcon,
        Custom
    }
}
