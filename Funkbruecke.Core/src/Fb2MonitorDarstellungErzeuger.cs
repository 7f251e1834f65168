/*
 * Turns FB2 frames and envelopes into readable monitor text: a status label, a one-line
 * description, and whether the content was an FB2 envelope and whether it is technical. Erzeuge
 * decodes the UTF-8 payload and tries the mesh-forwarding codec first, then the envelope codec,
 * and otherwise falls back to a generic data or control line. Decoded envelopes are normalized and
 * routed by their type letter to specialized builders. ErzeugeKarte takes the status and technical
 * flag from Erzeuge, then decodes again in the same order to fill the card fields. All free text
 * passes through Kuerze, which flattens line breaks, shows long Base64 as a size and truncates to
 * 140 characters.
 */
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Timing values, all in seconds.
/// </summary>
public static class Fb2MeshZeitregeln
{
    /// <summary>
    /// Default and upper bound for a link beacon's lifetime.
    /// </summary>
    public const int LinkBakeGueltigSekunden = 300;
    public const int WebHeartbeatTtlSekunden = 300;
    public const int WebInaktivNachlaufSekunden = 3600;

    /// <summary>
    /// A non-positive input means "use the default", and the result is then held between 30 and
    /// 300. For example, 0 becomes 300, 10 becomes 30 and 1000 becomes 300.
    /// </summary>
    public static int BegrenzeLinkBakeTtl(int sekunden) => Math.Clamp(sekunden <= 0 ? LinkBakeGueltigSekunden : sekunden, 30, LinkBakeGueltigSekunden);
}

/// <summary>
/// Result of Erzeuge. IstFb2Umschlag is true only on the envelope paths, and IstTechnisch marks
/// control and acknowledgement traffic as opposed to user content.
/// </summary>
public sealed record Fb2MonitorDarstellung(string Status, string Beschreibung, bool IstFb2Umschlag, bool IstTechnisch);

/// <summary>Lesbare Monitorkarte für FB2-Umschlag, Mesh-Weiterleitung und sonstige Rahmen.</summary>
public sealed record Fb2MonitorKartenDarstellung(
    string Titel,
    string Untertitel,
    string Route,
    string Inhalt,
    string Transport,
    bool IstFb2Umschlag,
    bool IstTechnisch);

public static class Fb2MonitorDarstellungErzeuger
{
    /// <summary>
    /// Character limit in Kuerze before the text is cut and "..." is appended.
    /// </summary>
    private const int MaximaleNutzdatenLaenge = 140;

    /// <summary>
    /// The order matters: mesh forwarding is tried before the envelope codec, so the first codec
    /// that accepts the text decides the display. Mode and byte count always come from the frame
    /// header, not from the payload.
    /// </summary>
    public static Fb2MonitorDarstellung Erzeuge(Fb2Rahmen rahmen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);

        var text = Encoding.UTF8.GetString(rahmen.Nutzdaten);
        if (MeshWeiterleitungCodec.VersucheDekodieren(text, out var weiterleitung, out _) && weiterleitung is not null)
            return ErzeugeMeshWeiterleitung(weiterleitung, rahmen.Kopf.Modus, rahmen.Kopf.NutzdatenBytes);

        // Fallback when neither codec accepts the text. The technical flag follows the header
        // kind, so only control frames count as technical.
        if (!Fb2UmschlagCodec.VersucheDekodieren(text, out var umschlag, out _) || umschlag is null)
            return new(
                rahmen.Kopf.Art == Fb2RahmenArt.Steuerung ? "FB2-Steuerung" : "FB2-Daten",
                $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}: {rahmen.Kopf.Art}, "
                + $"{rahmen.Kopf.NutzdatenBytes} Byte Nutzdaten. Inhalt: {Kuerze(text)}",
                false,
                rahmen.Kopf.Art == Fb2RahmenArt.Steuerung);

        return Erzeuge(umschlag, rahmen.Kopf.Modus, rahmen.Kopf.NutzdatenBytes);
    }

    /// <summary>
    /// Uses the same decode order as Erzeuge, so the card branch chosen here matches the branch
    /// that produced Status and IstTechnisch.
    /// </summary>
    public static Fb2MonitorKartenDarstellung ErzeugeKarte(Fb2Rahmen rahmen)
    {
        ArgumentNullException.ThrowIfNull(rahmen);
        var darstellung = Erzeuge(rahmen);
        var text = Encoding.UTF8.GetString(rahmen.Nutzdaten);
        // The transport line is the mode's display name, plus ", N Byte" only when the header byte
        // count is positive.
        var transport = FormatiereModus(rahmen.Kopf.Modus) + FormatiereBytes(rahmen.Kopf.NutzdatenBytes);

        if (MeshWeiterleitungCodec.VersucheDekodieren(text, out var weiterleitung, out _) && weiterleitung is not null)
            return new(
                darstellung.Status,
                $"Mesh · Sequenz {rahmen.Kopf.Sequenznummer}",
                $"{weiterleitung.UrsprungRufzeichen} → {string.Join(" → ", weiterleitung.Pfad)} → {weiterleitung.EndzielRufzeichen}",
                BeschreibeMeshInhalt(weiterleitung),
                transport,
                false,
                darstellung.IstTechnisch);

        if (!Fb2UmschlagCodec.VersucheDekodieren(text, out var umschlag, out _) || umschlag is null)
            return new(
                darstellung.Status,
                $"{rahmen.Kopf.Art} · Sequenz {rahmen.Kopf.Sequenznummer}",
                $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}",
                Kuerze(text),
                transport,
                darstellung.IstFb2Umschlag,
                darstellung.IstTechnisch);

        // Normalized first, so the type letter, route and sequence number in the subtitle come
        // from the envelope rather than from the frame header.
        var normalisiert = Fb2UmschlagCodec.Normalisiere(umschlag);
        return new(
            darstellung.Status,
            $"{BeschreibeUmschlagTyp(normalisiert.Typ)} · Sequenz {normalisiert.Sequenznummer}",
            FormatiereAdressierung(normalisiert),
            BeschreibeKartenInhalt(normalisiert),
            transport,
            true,
            darstellung.IstTechnisch);
    }

    /// <summary>
    /// A beacon check comes before any type letter. The letters are then compared
    /// case-insensitively, and any unmatched letter, including "D", ends as a plain
    /// "FB2-Nachricht". With the default nutzbytes of 0 the byte count is left out of the text.
    /// </summary>
    public static Fb2MonitorDarstellung Erzeuge(
        Fb2Umschlag umschlag,
        Fb2UebertragungsModus transportModus,
        int nutzbytes = 0)
    {
        ArgumentNullException.ThrowIfNull(umschlag);
        var normalisiert = Fb2UmschlagCodec.Normalisiere(umschlag);

        if (normalisiert.IstBake)
            return ErzeugeBake(normalisiert, transportModus, nutzbytes);

        if (normalisiert.Typ.Equals("M", StringComparison.OrdinalIgnoreCase))
            return ErzeugeModus(normalisiert, transportModus, nutzbytes);

        // Hop and end-to-end acknowledgements are built inline so they can carry their own
        // confirmation wording. Both are always technical.
        if (normalisiert.Typ.Equals("H", StringComparison.OrdinalIgnoreCase))
            return new(
                "FB2-Hop-ACK",
                $"{FormatiereAdressierung(normalisiert)} · Empfang am vorherigen Hop bestätigt · {FormatiereRest(normalisiert)} "
                + $"· Inhalt: {Kuerze(normalisiert.Daten)} · "
                + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
                true,
                true);

        if (normalisiert.Typ.Equals("A", StringComparison.OrdinalIgnoreCase))
            return new(
                "FB2-Ende-ACK",
                $"{FormatiereAdressierung(normalisiert)} · Zustellung am Endziel bestätigt · {FormatiereRest(normalisiert)} "
                + $"· Inhalt: {Kuerze(normalisiert.Daten)} · "
                + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
                true,
                true);

        // NACK and error envelopes count as technical, while file chunks and the default message
        // case do not.
        if (normalisiert.Typ.Equals("N", StringComparison.OrdinalIgnoreCase))
            return ErzeugeEinfach(normalisiert, transportModus, nutzbytes, "FB2-NACK", "negative Rückmeldung", true);

        if (normalisiert.Typ.Equals("F", StringComparison.OrdinalIgnoreCase))
            return ErzeugeEinfach(normalisiert, transportModus, nutzbytes, "FB2-Datei", "Datei-/Chunk-Daten", false);
        if (normalisiert.Typ.Equals("E", StringComparison.OrdinalIgnoreCase))
            return ErzeugeEinfach(normalisiert, transportModus, nutzbytes, "FB2-Fehler", "Fehlermeldung", true);

        return ErzeugeEinfach(normalisiert, transportModus, nutzbytes, "FB2-Nachricht", "Nutzdaten", false);
    }

    private static Fb2MonitorDarstellung ErzeugeBake(
        Fb2Umschlag umschlag,
        Fb2UebertragungsModus transportModus,
        int nutzbytes)
    {
        // A beacon whose short payload fails to decode is still reported as a technical envelope,
        // with the codec's error text shown.
        if (!Fb2BakeKurzCodec.VersucheDekodieren(umschlag.Daten, out var nutzlast, out var fehler)
            || nutzlast is null)
            return new(
                "FB2-BAKE ungültig",
                $"{umschlag.AbsenderRufzeichen} sendet technische Bake an BAKE, Nutzlast ungültig: {fehler}. "
                + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
                true,
                true);

        // Each neighbour is shown as call sign, mode name and quality, for example "X1 Mode 80 %",
        // joined with commas.
        var nachbarn = nutzlast.Nachbarn.Count == 0
            ? "keine Nachbarn gemeldet"
            : string.Join(", ", nutzlast.Nachbarn.Select(
                nachbar => $"{nachbar.Rufzeichen} {FormatiereModus(nachbar.Modus)} {nachbar.QualitaetProzent} %"));

        // A quality of zero or less is left out entirely instead of showing "0 %".
        var qualität = nutzlast.QualitaetProzent > 0 ? $", Qualität {nutzlast.QualitaetProzent} %" : "";
        var topologie = nutzlast.TopologieLinks.Count == 0
            ? "keine Topologie-Deltas"
            : $"{nutzlast.TopologieLinks.Count} Topologie-Delta(s)";
        // Empty station fields are dropped, so only the labels that have values appear in the
        // joined text.
        var webEintrag = new[]
        {
            string.IsNullOrWhiteSpace(nutzlast.Name) ? "" : "Name " + nutzlast.Name,
            string.IsNullOrWhiteSpace(nutzlast.Qth) ? "" : "QTH " + nutzlast.Qth,
            string.IsNullOrWhiteSpace(nutzlast.Trx) ? "" : "TRX " + nutzlast.Trx,
            string.IsNullOrWhiteSpace(nutzlast.Antenne) ? "" : "Antenne " + nutzlast.Antenne
        }.Where(wert => !string.IsNullOrWhiteSpace(wert));
        // The beacon carries its own mode as a number, which is mapped back to a mode before
        // formatting.
        return new(
            "FB2-BAKE",
            $"Technische Bake von {umschlag.AbsenderRufzeichen} · Version {nutzlast.Version} · Locator {nutzlast.Locator} · eigener Modus {FormatiereModus(Fb2ModusKurzCodec.ModusAusNummer(nutzlast.ModusNummer))}{qualität} · Nachbarn: {nachbarn} · Topologie: {topologie} · {string.Join(" · ", webEintrag)} · Chat: nein · Weiterleitung: nein · nächste Aktion: Modusprobe mit Bake-Absender. "
            + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
            true,
            true);
    }

    private static Fb2MonitorDarstellung ErzeugeMeshWeiterleitung(
        MeshWeiterleitungNutzlast weiterleitung,
        Fb2UebertragungsModus transportModus,
        int nutzbytes)
    {
        // Only these five payload kinds, compared without case, count as technical. Any other kind
        // is treated as user content.
        var technisch = weiterleitung.NutzlastArt.Equals("Ping", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Pong", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("HopBestaetigung", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Zustellbestaetigung", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Fehler", StringComparison.OrdinalIgnoreCase);
        // The status uses the payload kind exactly as received, so its spelling and case pass
        // through unchanged.
        return new(
            "FB2-Mesh-" + weiterleitung.NutzlastArt,
            $"{weiterleitung.UrsprungRufzeichen} → {string.Join(" → ", weiterleitung.Pfad)} → {weiterleitung.EndzielRufzeichen} "
            + $"· Rest-Hops {weiterleitung.RestHops} · Paket {weiterleitung.PaketId} "
            + $"· Inhalt: {BeschreibeMeshInhalt(weiterleitung)} · "
            + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
            false,
            technisch);
    }

    /// <summary>
    /// Ping and Pong payloads are decoded to show their ID and responder. If decoding fails, or the
    /// kind is anything else, the raw payload is shortened instead.
    /// </summary>
    private static string BeschreibeMeshInhalt(MeshWeiterleitungNutzlast weiterleitung)
    {
        if (weiterleitung.NutzlastArt.Equals("Ping", StringComparison.OrdinalIgnoreCase)
            && MeshPingCodec.VersucheDekodieren(weiterleitung.Nutzlast, out var ping, out _)
            && ping is not null)
            return "PING " + ping.PingId;
        if (weiterleitung.NutzlastArt.Equals("Pong", StringComparison.OrdinalIgnoreCase)
            && MeshPingCodec.VersucheDekodieren(weiterleitung.Nutzlast, out var pong, out _)
            && pong is not null)
            return "PONG " + pong.PingId + " von " + pong.AntwortRufzeichen;
        return Kuerze(weiterleitung.Nutzlast);
    }

    /// <summary>
    /// Also used by ErzeugeModus, so mode envelopes read the same in the status description and on
    /// the card. For "M", the neighbour-mode format is tried before the short command format.
    /// </summary>
    private static string BeschreibeKartenInhalt(Fb2Umschlag umschlag)
    {
        if (umschlag.Typ.Equals("M", StringComparison.OrdinalIgnoreCase)
            && Fb2NachbarModusNutzdatenCodec.VersucheDekodieren(umschlag.Daten, out var modusNutzlast, out _)
            && modusNutzlast is not null)
        {
            // Any kind other than Antwort is shown as "Probe".
            var art = modusNutzlast.Art == Fb2NachbarModusNutzdatenArt.Antwort ? "Antwort" : "Probe";
            return $"{art}: Bake {FormatiereModus(modusNutzlast.BakeModus)}, Probe {FormatiereModus(modusNutzlast.ProbeModus)}, Antwort {FormatiereModus(modusNutzlast.AntwortModus)}, maximal {FormatiereModus(modusNutzlast.HoechsterGemeinsamerModus)}";
        }

        if (umschlag.Typ.Equals("M", StringComparison.OrdinalIgnoreCase)
            && Fb2ModusKurzCodec.VersucheDekodieren(umschlag.Daten, out var befehl, out _)
            && befehl is not null)
        {
            return $"Modussteuerung {befehl.Aktion}: {FormatiereModus(befehl.Modus)}";
        }

        if (umschlag.Typ.Equals("N", StringComparison.OrdinalIgnoreCase))
            return BeschreibeNack(umschlag.Daten);

        if (umschlag.Typ.Equals("E", StringComparison.OrdinalIgnoreCase))
            return "Fehler: " + Kuerze(umschlag.Daten);

        return Kuerze(umschlag.Daten);
    }

    private static string BeschreibeNack(string daten)
    {
        // The text is trimmed first so leading whitespace does not hide the "N-" prefix. The rest
        // is split at the first colon only. For example, "N-42:timeout" gives "Paket 42, Grund
        // timeout", "N-42" gives "ohne Grund", and "N-" gives "Paket unbekannt, Grund ohne Grund".
        var rohText = (daten ?? string.Empty).Trim();
        if (rohText.StartsWith("N-", StringComparison.OrdinalIgnoreCase))
        {
            var teile = rohText[2..].Split(':', 2, StringSplitOptions.TrimEntries);
            var id = teile.Length > 0 && !string.IsNullOrWhiteSpace(teile[0]) ? teile[0] : "unbekannt";
            var grund = teile.Length > 1 && !string.IsNullOrWhiteSpace(teile[1]) ? teile[1] : "ohne Grund";
            return $"NACK: Paket {id}, Grund {grund}";
        }

        return "NACK: " + Kuerze(rohText);
    }

    /// <summary>
    /// All three outcomes are technical envelopes. The neighbour-mode payload is tried first, then
    /// the short command, and if both fail the result is "FB2-Modus offen" with the short codec's
    /// error.
    /// </summary>
    private static Fb2MonitorDarstellung ErzeugeModus(
        Fb2Umschlag umschlag,
        Fb2UebertragungsModus transportModus,
        int nutzbytes)
    {
        if (Fb2NachbarModusNutzdatenCodec.VersucheDekodieren(umschlag.Daten, out var modusNutzlast, out _)
            && modusNutzlast is not null)
        {
            return new(
                "FB2-Modus",
                $"{FormatiereAdressierung(umschlag)} · "
                + $"{BeschreibeKartenInhalt(umschlag)} · "
                + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
                true,
                true);
        }

        if (!Fb2ModusKurzCodec.VersucheDekodieren(umschlag.Daten, out var befehl, out var fehler)
            || befehl is null)
            return new(
                "FB2-Modus offen",
                $"{FormatiereAdressierung(umschlag)} · Modus-Nutzlast nicht als Kurzbefehl erkannt: {fehler}. "
                + $"Inhalt: {Kuerze(umschlag.Daten)} · Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
                true,
                true);

        // Maps the command's action character to a label. Any other character is shown as the
        // generic "Modussteuerung".
        var aktion = befehl.Aktion switch
        {
            '?' => "Modus testen",
            '+' => "Modus bestätigt",
            '-' => "Modus abgelehnt",
            '!' => "Modus festlegen",
            _ => "Modussteuerung"
        };

        return new(
            "FB2-Modus",
            $"{FormatiereAdressierung(umschlag)} · {aktion}: {FormatiereModus(befehl.Modus)} · "
            + $"Kennung {befehl.Kennung} · Kürzel {umschlag.Daten} · Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
            true,
            true);
    }

    /// <summary>
    /// Shared builder for envelope types that need no decoding of their payload. The result is
    /// always marked as an FB2 envelope, and only the technical flag varies.
    /// </summary>
    private static Fb2MonitorDarstellung ErzeugeEinfach(
        Fb2Umschlag umschlag,
        Fb2UebertragungsModus transportModus,
        int nutzbytes,
        string status,
        string zweck,
        bool technisch)
        => new(
            status,
            $"{FormatiereAdressierung(umschlag)} · {zweck} · {FormatiereRest(umschlag)} · Inhalt: {Kuerze(umschlag.Daten)} · "
            + $"Transport {FormatiereModus(transportModus)}{FormatiereBytes(nutzbytes)}.",
            true,
            technisch);

    private static string FormatiereAdressierung(Fb2Umschlag umschlag)
        => umschlag.AbsenderRufzeichen + " → " + string.Join(" → ", umschlag.Pfad);

    /// <summary>
    /// Direct envelopes show just "direkt". Otherwise the next hop, the final target and the
    /// remaining hops are shown.
    /// </summary>
    private static string FormatiereRest(Fb2Umschlag umschlag)
        => umschlag.IstDirekt
            ? "direkt"
            : $"nächster Hop {umschlag.NaechsterHop}, Ziel {umschlag.ZielRufzeichen}, "
              + $"Rest-Hops {umschlag.RestHops}";

    private static string FormatiereModus(Fb2UebertragungsModus modus)
        => Fb2ModusKatalog.Hole(modus).AnzeigeName;

    /// <summary>
    /// Matches exact uppercase letters only. Anything else shows as "FB2".
    /// </summary>
    private static string BeschreibeUmschlagTyp(string typ) => typ switch
    {
        "D" => "Nachricht",
        "M" => "Modus",
        "H" => "Hop-ACK",
        "A" => "Ende-ACK",
        "N" => "NACK",
        "F" => "Datei",
        "E" => "Fehler",
        _ => "FB2"
    };

    private static string FormatiereBytes(int bytes)
        => bytes <= 0 ? "" : $", {bytes} Byte";

    /// <summary>
    /// Steps in order: null becomes empty, CR and LF become spaces, then the text is trimmed. Blank
    /// text gives "-". Base64-shaped text is replaced by its decoded size before the length check,
    /// so large binary blobs are never shown even in truncated form. For example, a 200-character
    /// sentence becomes its first 140 characters plus "...".
    /// </summary>
    private static string Kuerze(string text)
    {
        var bereinigt = (text ?? string.Empty)
            .Replace("\r", " ", StringComparison.Ordinal)
            .Replace("\n", " ", StringComparison.Ordinal)
            .Trim();

        if (string.IsNullOrWhiteSpace(bereinigt))
            return "-";

        if (VersucheBase64GroesseZuErmitteln(bereinigt, out var inhaltsbytes))
            return "DATA=" + FormatiereDatengroesse(inhaltsbytes);

        return bereinigt.Length <= MaximaleNutzdatenLaenge
            ? bereinigt
            : bereinigt[..MaximaleNutzdatenLaenge] + "...";
    }

    /// <summary>Erkennt reines Base64 mit oder ohne "DATA="-Präfix und ermittelt die Größe der dekodierten Daten.</summary>
    private static bool VersucheBase64GroesseZuErmitteln(string text, out int bytes)
    {
        bytes = 0;
        // A "DATA=" prefix is removed, ignoring case, before the shape checks.
        var kern = text.StartsWith("DATA=", StringComparison.OrdinalIgnoreCase)
            ? text[5..].Trim()
            : text.Trim();
        // At least 48 characters, which would decode to at least 36 bytes, and a multiple of 4.
        // Shorter tokens stay visible as text.
        if (kern.Length < 48 || kern.Length % 4 != 0)
            return false;
        // char.IsLetterOrDigit also accepts non-ASCII letters. Such text passes this filter but
        // makes the decoder throw, which leads to the FormatException branch.
        if (kern.Any(zeichen => !char.IsLetterOrDigit(zeichen) && zeichen is not '+' and not '/' and not '='))
            return false;
        try
        {
            bytes = Convert.FromBase64String(kern).Length;
            // Text that decodes to zero bytes is not treated as data.
            return bytes > 0;
        }
        catch (FormatException)
        {
            bytes = 0;
            return false;
        }
    }

    /// <summary>
    /// Uses 1024 steps and German formatting with a decimal comma and at most one decimal place.
    /// For example, 1536 bytes gives "1,5 kByte" and 3145728 bytes gives "3 MByte".
    /// </summary>
    private static string FormatiereDatengroesse(int bytes)
    {
        if (bytes < 1024)
            return bytes + " Byte";
        var kByte = bytes / 1024.0;
        if (kByte < 1024)
            return kByte.ToString("0.#", System.Globalization.CultureInfo.GetCultureInfo("de-DE")) + " kByte";
        return (kByte / 1024.0).ToString("0.#", System.Globalization.CultureInfo.GetCultureInfo("de-DE")) + " MByte";
    }
}
