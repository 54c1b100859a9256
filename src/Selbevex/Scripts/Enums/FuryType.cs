/*
 * Fury mode variants; Default is zero, the value of an unset field.
 */
namespace Selbevex.Scripts.Enums
{
    public enum FuryType
    {
        Default,
        Toxic,
        Plasma
    }
}
