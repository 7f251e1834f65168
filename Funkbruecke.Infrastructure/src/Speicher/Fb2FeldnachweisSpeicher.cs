/*
 * Keeps field proofs in one JSON file under an "fb2" subfolder of the base folder and derives
 * production proofs from them. Every access covers the whole file: LadeAlle reads and sorts it,
 * Speichere rewrites it, and SpeichereNeu combines both to replace or add one entry.
 * SpeichereAusAbnahme checks an acceptance proposal and evaluates the proof again before it calls
 * SpeichereNeu.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Speicher;

public sealed record Fb2FeldnachweisDaten(
    int SchemaVersion,
    DateTimeOffset GespeichertAm,
    IReadOnlyList<Fb2Feldnachweis> Nachweise);

public sealed record Fb2FeldnachweisSpeicherErgebnis(
    bool Gespeichert,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2Feldnachweis? Nachweis,
    Fb2NachbarFeldnachweis Nachbarlink);

public sealed class Fb2FeldnachweisSpeicher
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading; relaxed escaping writes
    /// non-ASCII text such as umlauts unescaped.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptionen = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        WriteIndented = true,
    };

    private readonly string _ordner;
    private readonly string _dateiPfad;

    public Fb2FeldnachweisSpeicher(string basisOrdner)
    {
        _ordner = Path.Combine(basisOrdner, "fb2");
        _dateiPfad = Path.Combine(_ordner, "fb2-feldnachweise.json");
    }

    public string DateiPfad => _dateiPfad;

    public IReadOnlyList<Fb2Feldnachweis> LadeAlle()
    {
        // A missing file means nothing has been stored yet, so an empty list is returned instead
        // of an exception.
        if (!File.Exists(_dateiPfad)) return [];

        var json = File.ReadAllText(_dateiPfad, Encoding.UTF8);
        var daten = JsonSerializer.Deserialize<Fb2FeldnachweisDaten>(json, JsonOptionen);
        // A file holding just null yields an empty list; entries with blank ids are dropped and
        // the rest come back newest ErfasstAm first.
        return daten?.Nachweise
            .Where(nachweis => !string.IsNullOrWhiteSpace(nachweis.NachweisId))
            .OrderByDescending(nachweis => nachweis.ErfasstAm)
            .ToArray() ?? [];
    }

    public void Speichere(IReadOnlyList<Fb2Feldnachweis> nachweise)
    {
        Directory.CreateDirectory(_ordner);
        // Schema version 1 and the current UTC time are written, with the same filter and order
        // that LadeAlle applies.
        var daten = new Fb2FeldnachweisDaten(
            1,
            DateTimeOffset.UtcNow,
            nachweise
                .Where(nachweis => !string.IsNullOrWhiteSpace(nachweis.NachweisId))
                .OrderByDescending(nachweis => nachweis.ErfasstAm)
                .ToArray());
        File.WriteAllText(_dateiPfad, JsonSerializer.Serialize(daten, JsonOptionen), Encoding.UTF8);
    }

    public Fb2Feldnachweis SpeichereNeu(Fb2Feldnachweis nachweis)
    {
        ArgumentNullException.ThrowIfNull(nachweis);
        // Ids compare case-insensitively, so a stored "ABC" is replaced by a new "abc" rather than
        // kept beside it.
        var nachweise = LadeAlle()
            .Where(eintrag => !eintrag.NachweisId.Equals(nachweis.NachweisId, StringComparison.OrdinalIgnoreCase))
            .ToList();
        // The front position does not last, because Speichere sorts again by ErfasstAm; a proof
        // with a blank id is dropped there but still returned.
        nachweise.Insert(0, nachweis);
        Speichere(nachweise);
        return nachweis;
    }

    public IReadOnlyList<Fb2ModusProduktivNachweis> LadeProduktivNachweise() =>
        Fb2ProduktivnachweisPruefung.ErzeugeAusFeldnachweisen(LadeAlle());

    public IReadOnlyList<Fb2StationsProduktivNachweis> LadeStationsProduktivNachweise() =>
        Fb2ProduktivnachweisPruefung.ErzeugeStationsNachweiseAusFeldnachweisen(LadeAlle());

    public Fb2FeldnachweisSpeicherErgebnis SpeichereAusAbnahme(Fb2FeldnachweisAbnahmeVorschlag vorschlag)
    {
        ArgumentNullException.ThrowIfNull(vorschlag);
        // First gate: the proposal must allow saving and carry a proof, otherwise its own status
        // texts are passed back.
        if (!vorschlag.DarfSpeichern || vorschlag.Feldnachweis.Nachweis is null)
        {
            return new Fb2FeldnachweisSpeicherErgebnis(
                false,
                vorschlag.Status,
                vorschlag.Detail,
                vorschlag.NaechsteAktion,
                vorschlag.Feldnachweis.Nachweis,
                vorschlag.Nachbarlink);
        }

        var nachweis = vorschlag.Feldnachweis.Nachweis;
        // Second gate: the proof is written only if it is mesh-capable and a neighbour link; both
        // detail texts are then joined with a space.
        var bewertung = Fb2FeldnachweisPruefung.Bewerte(nachweis);
        var nachbarlink = Fb2FeldnachweisPruefung.ErzeugeNachbarlink(nachweis);
        if (!bewertung.IstMeshTauglich || !nachbarlink.IstNachbarlink)
        {
            return new Fb2FeldnachweisSpeicherErgebnis(
                false,
                "FB2-Feldnachweis nicht gespeichert.",
                bewertung.Detail + " " + nachbarlink.Detail,
                nachbarlink.NaechsteAktion,
                nachweis,
                nachbarlink);
        }

        var gespeichert = SpeichereNeu(nachweis);
        return new Fb2FeldnachweisSpeicherErgebnis(
            true,
            "FB2-Feldnachweis gespeichert.",
            nachbarlink.Detail + " Datei: " + _dateiPfad + ".",
            "Nachbarlink in Mesh-Freigabe, Karte und Modusentscheidung verwenden.",
            gespeichert,
            nachbarlink);
    }
}
