/*
 * Stores mesh station profiles in basisOrdner/mesh/mesh-stationen.json and reads them back.
 * Loading and saving run the same pipeline. It drops invalid or expired stations, keeps one
 * profile per normalized call sign (the one with the highest AktualisiertUnix), and sorts by that
 * call sign. The caller passes the current time and the maximum age, so expiry is decided anew on
 * each call. A profile that was valid when saved can therefore vanish on a later load. Loesche
 * removes the file.
 */
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record MeshKartenSpeicherDaten(
    int SchemaVersion,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<MeshStationsProfilKurzpaket> Stationen);

public sealed class MeshKartenSpeicher
{
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true
    };

    private readonly string _meshOrdner;
    private readonly string _dateiPfad;

    public MeshKartenSpeicher(string basisOrdner)
    {
        _meshOrdner = Path.Combine(basisOrdner, "mesh");
        _dateiPfad = Path.Combine(_meshOrdner, "mesh-stationen.json");
    }

    public string DateiPfad => _dateiPfad;

    public IReadOnlyList<MeshStationsProfilKurzpaket> LadeStationen(
        DateTimeOffset jetzt,
        TimeSpan maximaleAlterung)
    {
        if (!File.Exists(_dateiPfad))
        {
            return Array.Empty<MeshStationsProfilKurzpaket>();
        }

        var json = File.ReadAllText(_dateiPfad, Encoding.UTF8);
        var daten = JsonSerializer.Deserialize<MeshKartenSpeicherDaten>(json, JsonOptionen);
        // The file can contain the JSON literal null. That case yields an empty list instead of
        // failing later.
        if (daten is null)
        {
            return Array.Empty<MeshStationsProfilKurzpaket>();
        }

        return daten.Stationen
            .Where(station => IstGueltig(station, jetzt, maximaleAlterung))
            .GroupBy(
                station => StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen),
                StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe
    .OrderByDescending(station => station.AktualisiertUnix)
    .First())
            .OrderBy(station => StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen), StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public void SpeichereStationen(
        IReadOnlyList<MeshStationsProfilKurzpaket> stationen,
        DateTimeOffset jetzt,
        TimeSpan maximaleAlterung)
    {
        Directory.CreateDirectory(_meshOrdner);
        var gueltig = stationen
            .Where(station => IstGueltig(station, jetzt, maximaleAlterung))
            .GroupBy(
                station => StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen),
                StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe
    .OrderByDescending(station => station.AktualisiertUnix)
    .First())
            .OrderBy(station => StationsProfilPruefung.NormalisiereRufzeichen(station.Rufzeichen), StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // GespeichertAm takes the supplied jetzt, not the system clock.
        var daten = new MeshKartenSpeicherDaten(1, jetzt, gueltig);
        File.WriteAllText(_dateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
    }

    /// <summary>
    /// A missing file is not an error.
    /// </summary>
    public void Loesche()
    {
        if (File.Exists(_dateiPfad))
        {
            File.Delete(_dateiPfad);
        }
    }

    private static bool IstGueltig(
        MeshStationsProfilKurzpaket station,
        DateTimeOffset jetzt,
        TimeSpan maximaleAlterung)
    {
        // A profile without a call sign, or with a timestamp of zero or less, is never valid,
        // whatever its age.
        if (string.IsNullOrWhiteSpace(station.Rufzeichen) || station.AktualisiertUnix <= 0)
        {
            return false;
        }

        var aktualisiert = DateTimeOffset.FromUnixTimeSeconds(station.AktualisiertUnix);
        // The validity the station declares is limited to between 5 minutes and 24 hours. For
        // example, 60 becomes 300 and 100000 becomes 86400.
        var gueltigSekunden = Math.Clamp(station.GueltigSekunden, 300, 86_400);
        var stationsGrenze = TimeSpan.FromSeconds(gueltigSekunden);
        // The larger limit wins. With maximaleAlterung of 1 h and a station value of 600 s, the
        // limit is 1 h. With a station value of 7200 s, the limit is 2 h.
        var anwendungsGrenze = maximaleAlterung > stationsGrenze
            ? maximaleAlterung
            : stationsGrenze;

        // The limit is inclusive. A timestamp in the future gives a negative age and therefore
        // passes.
        return jetzt - aktualisiert <= anwendungsGrenze;
    }
}
