/*
 * Keys of AudioManager's sound map; unmapped values only log a warning.
 */
namespace Audio
{
    public enum SoundType
    {
        UIHover,
        UIClick,
        Impact
    }
}
