/*
 * Three-level verdict for audio calibration: ok, warning or block.
 */
namespace Funkbruecke.Core.Kern;

public enum AudioKalibrierungStatus
{
    Ok,
    Warnung,
    Sperre,
}
