/*
 * Grades a set of mesh and transfer parameters against fixed ranges, each as Ok, Warnung or
 * Sperre. PruefeParameter builds one row per area through private Bewerte helpers, adds two rows
 * that are fixed at Ok, then takes the worst grade as the overall result and chooses status,
 * message and next action from it. PruefeDateigroesse grades a single file size on its own and is
 * not called by PruefeParameter. The static class keeps no state between calls.
 */
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// One result row: area name, formatted working value, allowed range as text, grade, and a hint for
/// the operator.
/// </summary>
public sealed record FunkbrueckeFeldtestGrenze(
    string Bereich,
    string Arbeitswert,
    string Grenze,
    FeldtestGrenzenBewertung Bewertung,
    string Hinweis);

/// <summary>
/// Overall result; FunkbetriebEmpfohlen is false only for Sperre, so a Warnung still recommends
/// operation.
/// </summary>
public sealed record FunkbrueckeFeldtestGrenzenPruefung(
    FeldtestGrenzenBewertung Gesamtbewertung,
    bool FunkbetriebEmpfohlen,
    string Status,
    string Meldung,
    string NaechsteAktion,
    IReadOnlyList<FunkbrueckeFeldtestGrenze> Grenzen);

public static class FunkbrueckeFeldtestGrenzen
{
    /// <summary>
    /// EmpfohleneMaximaleHops is also the warning threshold in BewerteHops; the TTL,
    /// duplicate-marker and link-age constants only appear in range texts, and their checks use
    /// literal bounds, so changing those constants alters the text but not the grading.
    /// </summary>
    public const int EmpfohleneMeshTtlMinuten = 30;
    public const int EmpfohlenesRetryIntervallMinuten = 2;
    public const int EmpfohleneRetryVersuche = 3;
    public const int EmpfohleneMaximaleHops = 8;
    public const int EmpfohleneDuplikatMerkerMinuten = 45;
    public const int EmpfohleneLinkAlterMinuten = 30;

    /// <summary>
    /// Chunk size is in bytes; every other argument except retryVersuche is in minutes.
    /// </summary>
    public static FunkbrueckeFeldtestGrenzenPruefung PruefeParameter(
        int dateiChunkGroesse,
        int meshTtlMinuten,
        int maximaleHops,
        int duplikatMerkerMinuten,
        int linkAlterMinuten,
        int retryIntervallMinuten,
        int retryVersuche)
    {
        // The array order is the order of the Grenzen list handed to the caller. The Datei-Limit
        // row here is always Ok and only states the 24 KiB cap, since real file sizes are graded
        // by PruefeDateigroesse. The Prioritäten row is also a fixed Ok.
        var grenzen = new[]
        {
            BewertePaketgroesse(dateiChunkGroesse),
            ErzeugeOk("Datei-Limit", $"maximal {DateiTransferCodec.FormatiereDateigroesse(24 * 1024)}", "Feldtestgrenze 24 KiB", "Größere Dateien bleiben gesperrt, bis echte Funkstrecken das tragen."),
            BewerteMeshTtl(meshTtlMinuten),
            BewerteHops(maximaleHops),
            BewerteDuplikatMerker(duplikatMerkerMinuten),
            BewerteLinkAlter(linkAlterMinuten),
            BewerteRetry(retryIntervallMinuten, retryVersuche),
            ErzeugeOk("Prioritäten", "ACK, Mesh-ACK, Fehler, NACK, Wiederholung, Nutzdaten, Bake", "Steuerverkehr vor Nutzdaten", "Der Sendeplan hält kurze Steuerpakete und Wiederholungen vor Routineverkehr.")
        };

        // The worst grade wins: any Sperre beats any Warnung, which beats Ok. For example, chunk
        // size 200 (Warnung) with 25 hops (Sperre) yields Sperre. Because the two fixed rows are
        // Ok, inputs inside every recommended band yield Ok.
        var bewertung = grenzen.Any(grenze => grenze.Bewertung == FeldtestGrenzenBewertung.Sperre) ? FeldtestGrenzenBewertung.Sperre :
            grenzen.Any(grenze => grenze.Bewertung == FeldtestGrenzenBewertung.Warnung) ? FeldtestGrenzenBewertung.Warnung :
            FeldtestGrenzenBewertung.Ok;
        var status = FormatiereBewertung(bewertung);
        // The bewertung above can only be one of the three named values, so the discard arms here
        // and below are not reached from this method.
        var meldung = bewertung switch
        {
            FeldtestGrenzenBewertung.Ok => "Feldtestgrenzen passen: Paketgrößen, Mesh-Zeiten, Retry, Prioritäten und Dateilimit liegen im Arbeitsbereich.",
            FeldtestGrenzenBewertung.Warnung => "Feldtestgrenzen mit Warnung: Einige Werte sind möglich, sollten draußen aber bewusst beobachtet werden.",
            FeldtestGrenzenBewertung.Sperre => "Feldtestgrenzen blockieren: Mindestens ein Wert liegt außerhalb des erlaubten Arbeitsbereichs.",
            _ => "Feldtestgrenzen geprüft."
        };
        var naechsteAktion = bewertung switch
        {
            FeldtestGrenzenBewertung.Ok => "Mit kurzer Mesh-Nachricht, ACK und kleiner Datei testen.",
            FeldtestGrenzenBewertung.Warnung => "Warnwerte vor dem Feldtest reduzieren oder bewusst protokollieren.",
            FeldtestGrenzenBewertung.Sperre => "Grenzwerte korrigieren, bevor ein Sendeauftrag vorbereitet wird.",
            _ => "Grenzwerte prüfen."
        };

        // The grenzen array is returned as the IReadOnlyList, in the order it was built.
        return new FunkbrueckeFeldtestGrenzenPruefung(bewertung, bewertung != FeldtestGrenzenBewertung.Sperre, status, meldung, naechsteAktion, grenzen);
    }

    /// <summary>
    /// Checks run in order: non-positive, then above 24576 bytes, then above 12288 bytes. For
    /// example, 24576 bytes gives Warnung because only values strictly above the cap are blocked,
    /// 12288 gives Ok, 20000 gives Warnung and 0 gives Sperre.
    /// </summary>
    public static FunkbrueckeFeldtestGrenze PruefeDateigroesse(long bytes)
    {
        if (bytes <= 0)
        {
            return new FunkbrueckeFeldtestGrenze("Datei-Limit", $"{bytes} Byte", $"1 Byte bis {DateiTransferCodec.FormatiereDateigroesse(24 * 1024)}", FeldtestGrenzenBewertung.Sperre, "Leere Dateien werden nicht als FB1-Datei übertragen.");
        }

        if (bytes > 24 * 1024)
        {
            return new FunkbrueckeFeldtestGrenze("Datei-Limit", DateiTransferCodec.FormatiereDateigroesse(bytes), $"maximal {DateiTransferCodec.FormatiereDateigroesse(24 * 1024)}", FeldtestGrenzenBewertung.Sperre, "Datei ist für den aktuellen Funkbetrieb zu groß.");
        }

        if (bytes > 12 * 1024)
        {
            return new FunkbrueckeFeldtestGrenze("Datei-Limit", DateiTransferCodec.FormatiereDateigroesse(bytes), $"maximal {DateiTransferCodec.FormatiereDateigroesse(24 * 1024)}", FeldtestGrenzenBewertung.Warnung, "Große Feldtestdatei: Erst Route, ACK und Resume mit kleiner Datei prüfen.");
        }

        return new FunkbrueckeFeldtestGrenze("Datei-Limit", DateiTransferCodec.FormatiereDateigroesse(bytes), $"maximal {DateiTransferCodec.FormatiereDateigroesse(24 * 1024)}", FeldtestGrenzenBewertung.Ok, "Dateigröße passt zur aktuellen Feldtestgrenze.");
    }

    /// <summary>
    /// Hard range is 40 to 240 bytes; 181 to 240 is a Warnung. For example, 180 gives Ok, 181 gives
    /// Warnung and 241 gives Sperre.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewertePaketgroesse(int chunkGroesse)
    {
        if (chunkGroesse is < 40 or > 240)
        {
            return new FunkbrueckeFeldtestGrenze("Paketgröße", $"{chunkGroesse} Byte je Datei-Chunk", "40-240 Byte", FeldtestGrenzenBewertung.Sperre, "Chunkgröße liegt außerhalb des FB1-Arbeitsbereichs.");
        }

        if (chunkGroesse > 180)
        {
            return new FunkbrueckeFeldtestGrenze("Paketgröße", $"{chunkGroesse} Byte je Datei-Chunk", "Standard 120 Byte, maximal 240 Byte", FeldtestGrenzenBewertung.Warnung, "Große Chunks nur bei stabiler Strecke und sauberem ACK-Verhalten verwenden.");
        }

        return ErzeugeOk("Paketgröße", $"{chunkGroesse} Byte je Datei-Chunk", "40-240 Byte, Standard 120 Byte", "Chunkgröße passt zur robusten FB1-Feldteststufe.");
    }

    /// <summary>
    /// Hard range is 1 to 1440 minutes; inside it, 1 to 4 and 121 to 1440 give Warnung. For
    /// example, 3 gives Warnung, 0 gives Sperre and 30 gives Ok.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewerteMeshTtl(int minuten)
    {
        if (minuten is < 1 or > 1440)
        {
            return new FunkbrueckeFeldtestGrenze("Mesh-TTL", $"{minuten} min", $"1-1440 min, empfohlen {EmpfohleneMeshTtlMinuten} min", FeldtestGrenzenBewertung.Sperre, "TTL liegt außerhalb der speicherbaren Mesh-Grenzen.");
        }

        if (minuten < 5 || minuten > 120)
        {
            return new FunkbrueckeFeldtestGrenze("Mesh-TTL", $"{minuten} min", $"Feldtestempfehlung 5-120 min, Standard {EmpfohleneMeshTtlMinuten} min", FeldtestGrenzenBewertung.Warnung, "Sehr kurze oder sehr lange TTL erschwert reproduzierbare Mehrstationsversuche.");
        }

        return ErzeugeOk("Mesh-TTL", $"{minuten} min", $"Feldtestempfehlung 5-120 min, Standard {EmpfohleneMeshTtlMinuten} min", "Mesh-Pakete bleiben lange genug gültig und laufen trotzdem ab.");
    }

    /// <summary>
    /// Hard range is 1 to 20 hops; 9 to 20 gives Warnung because the threshold is
    /// EmpfohleneMaximaleHops (8).
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewerteHops(int hops)
    {
        if (hops < 1 || hops > 20)
        {
            return new FunkbrueckeFeldtestGrenze("Hop-Limit", $"{hops} Hop(s)", $"1-20 Hop(s), empfohlen höchstens {EmpfohleneMaximaleHops}", FeldtestGrenzenBewertung.Sperre, "Hop-Limit liegt außerhalb der Mesh-Arbeitsgrenze.");
        }

        if (hops > EmpfohleneMaximaleHops)
        {
            return new FunkbrueckeFeldtestGrenze("Hop-Limit", $"{hops} Hop(s)", $"empfohlen höchstens {EmpfohleneMaximaleHops} Hop(s)", FeldtestGrenzenBewertung.Warnung, "Viele Hops erhöhen Airtime, Fehlerpfade und Schleifenrisiko.");
        }

        return ErzeugeOk("Hop-Limit", $"{hops} Hop(s)", $"empfohlen höchstens {EmpfohleneMaximaleHops} Hop(s)", "Hop-Limit passt zur aktuellen Mesh-Arbeitsfassung.");
    }

    /// <summary>
    /// There is no warning band here: 5 to 240 minutes is Ok and anything else is Sperre.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewerteDuplikatMerker(int minuten)
    {
        if (minuten < 5 || minuten > 240)
        {
            return new FunkbrueckeFeldtestGrenze("Duplikat-Merker", $"{minuten} min", $"5-240 min, Standard {EmpfohleneDuplikatMerkerMinuten} min", FeldtestGrenzenBewertung.Sperre, "Duplikat-Merker liegt außerhalb des erlaubten Profilspeichers.");
        }

        return ErzeugeOk("Duplikat-Merker", $"{minuten} min", $"5-240 min, Standard {EmpfohleneDuplikatMerkerMinuten} min", "Gesehene Paket-IDs werden ausreichend lange blockiert.");
    }

    /// <summary>
    /// Hard range is 5 to 240 minutes; 91 to 240 gives Warnung. For example, 90 gives Ok and 91
    /// gives Warnung.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewerteLinkAlter(int minuten)
    {
        if (minuten < 5 || minuten > 240)
        {
            return new FunkbrueckeFeldtestGrenze("Link-Alter", $"{minuten} min", $"5-240 min, Standard {EmpfohleneLinkAlterMinuten} min", FeldtestGrenzenBewertung.Sperre, "Link-Alter liegt außerhalb der Mesh-Arbeitsgrenze.");
        }

        if (minuten > 90)
        {
            return new FunkbrueckeFeldtestGrenze("Link-Alter", $"{minuten} min", $"Feldtestempfehlung 5-90 min, Standard {EmpfohleneLinkAlterMinuten} min", FeldtestGrenzenBewertung.Warnung, "Sehr alte Links können Routen besser aussehen lassen, als sie draußen sind.");
        }

        return ErzeugeOk("Link-Alter", $"{minuten} min", $"Feldtestempfehlung 5-90 min, Standard {EmpfohleneLinkAlterMinuten} min", "Alte Nachbarinformationen laufen rechtzeitig aus.");
    }

    /// <summary>
    /// Interval and attempts are graded as one row, so one bad part decides the grade for both. For
    /// example, 5 minutes with 7 attempts gives Warnung, while 0 minutes with 3 attempts gives
    /// Sperre.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze BewerteRetry(int intervallMinuten, int versuche)
    {
        // Checks the hard limits before the warning band, so an out-of-range value is never
        // reported as a mere Warnung.
        if (intervallMinuten < 1 || intervallMinuten > 60 || versuche < 1 || versuche > 10)
        {
            return new FunkbrueckeFeldtestGrenze("Retry", $"{intervallMinuten} min, {versuche} Versuch(e)", "Intervall 1-60 min, Versuche 1-10", FeldtestGrenzenBewertung.Sperre, "Retry-Werte liegen außerhalb der speicherbaren Mesh-Grenzen.");
        }

        if (intervallMinuten > 10 || versuche > 5)
        {
            return new FunkbrueckeFeldtestGrenze("Retry", $"{intervallMinuten} min, {versuche} Versuch(e)", "Feldtestempfehlung 1-10 min und höchstens 5 Versuche", FeldtestGrenzenBewertung.Warnung, "Lange oder viele Wiederholungen können den Kanal in kleinen Netzen unnötig belegen.");
        }

        return ErzeugeOk("Retry", $"{intervallMinuten} min, {versuche} Versuch(e)", "Feldtestempfehlung 1-10 min und höchstens 5 Versuche", "Wiederholungen sind kurz genug, ohne Routineverkehr zu verdrängen.");
    }

    /// <summary>
    /// Shortcut for rows that are always graded Ok.
    /// </summary>
    private static FunkbrueckeFeldtestGrenze ErzeugeOk(string bereich, string arbeitswert, string grenze, string hinweis)
    {
        return new FunkbrueckeFeldtestGrenze(bereich, arbeitswert, grenze, FeldtestGrenzenBewertung.Ok, hinweis);
    }

    /// <summary>
    /// Maps the three known grades to display text; any other enum value falls back to its ToString
    /// name.
    /// </summary>
    private static string FormatiereBewertung(FeldtestGrenzenBewertung bewertung)
    {
        return bewertung switch
        {
            FeldtestGrenzenBewertung.Ok => "OK",
            FeldtestGrenzenBewertung.Warnung => "Warnung",
            FeldtestGrenzenBewertung.Sperre => "Sperre",
            _ => bewertung.ToString()
        };
    }
}

/// <summary>
/// Holds one numbered quick-start step with phase, goal, action and expected result; the boolean
/// flag is carried as data and is not evaluated by FunkbrueckeFeldtestGrenzen.
/// </summary>
public sealed record FunkbrueckeFeldtestKurzstartSchritt(
    int Nummer,
    string Phase,
    string Ziel,
    string Aktion,
    string ErwartetesErgebnis,
    bool PflichtVorFunkbetrieb);
