/*
 * Two immutable records: one holds an operating profile's settings (baud rate, mark and space
 * tones, bandwidth, FEC and ARQ flags), the other a snapshot of radio state.
 */
namespace Funkbruecke.Core.Kern;

public sealed record BetriebsProfil(
    string Name,
    int Baudrate,
    double MarkFrequenzHz,
    double SpaceFrequenzHz,
    int BandbreiteHz,
    bool NutztFec,
    bool NutztArq,
    string Beschreibung);

public sealed record CatZustand(
    string Geraet,
    string Schnittstelle,
    long FrequenzHz,
    string Betriebsart,
    string Vfo,
    bool SplitAktiv,
    bool PttAktiv,
    int LeistungWatt,
    int Smeter,
    double Swr);
