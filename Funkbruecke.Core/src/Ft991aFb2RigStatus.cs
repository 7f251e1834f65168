/*
 * Intended rig operation and a three-level verdict on rig status.
 */
namespace Funkbruecke.Core.Kern;

public enum Ft991aFb2Betriebsabsicht
{
    Trockenlauf,
    LokalerAudiotest,
    EchteCatPttAussendung,
}

public enum RigBetriebsStatus
{
    Ok,
    Warnung,
    Sperre,
}
