/*
 * Converts a beacon payload record to and from one compact text line and judges a received
 * envelope that carries such a line. Kodiere and VersucheDekodieren both pass the record through
 * Normalisiere, so trimming, clamping, callsign cleanup and deduplication are the same on both
 * sides. Free text is percent-escaped by KodiereFeld and restored by DekodiereFeld, while the
 * neighbour and topology lists use their own separators. Helpers signal bad input with
 * ArgumentException or FormatException, which VersucheDekodieren turns into a false result and a
 * message. BewerteEmpfang uses that result to decide whether to prepare a direct mode probe to the
 * sender.
 */
using System.Globalization;

namespace Funkbruecke.Core.Kern;

public static class Fb2BakeKurzCodec
{
    /// <summary>
    /// Written as the first field; decoding compares it case-insensitively, so "b" is also
    /// accepted.
    /// </summary>
    public const string Kennung = "B";

    private const char FeldTrennzeichen = ';';
    private const char ListenTrennzeichen = ',';
    private const char NachbarTrennzeichen = ':';
    private const char TopologieLinkTrennzeichen = '>';
    private const string LeereListeKennung = "-";
    /// <summary>
    /// Callsigns are cut to this length after character filtering, not before.
    /// </summary>
    private const int MaximaleRufzeichenlaenge = 12;
    /// <summary>
    /// Links beyond this count are dropped silently by Normalisiere and the decoder, in input
    /// order.
    /// </summary>
    private const int MaximaleTopologieLinks = 2;

    public static string Kodiere(Fb2BakeKurzNutzlast bake)
    {
        ArgumentNullException.ThrowIfNull(bake);

        // Normalisiere throws ArgumentException when version or locator is blank, so no line
        // without V or L is ever produced.
        var normalisiert = Normalisiere(bake);
        // Fixed order with R always present; an empty neighbour list is written as "-". Example:
        // version "1.0", locator " jo31", mode 3, no neighbours gives "B;V=1.0;L=JO31;M=3;R=-".
        var felder = new List<string>
        {
            Kennung,
            "V=" + KodiereFeld(normalisiert.Version),
            "L=" + KodiereFeld(normalisiert.Locator),
            "M=" + normalisiert.ModusNummer.ToString(CultureInfo.InvariantCulture),
            "R=" + KodiereNachbarn(normalisiert.Nachbarn)
        };

        FuegeOptionalHinzu(felder, "Q", normalisiert.Qth);
        FuegeOptionalHinzu(felder, "N", normalisiert.Name);
        FuegeOptionalHinzu(felder, "T", normalisiert.Trx);
        FuegeOptionalHinzu(felder, "A", normalisiert.Antenne);
        // X is left out entirely when there are no links. Its callsigns have already been reduced
        // to letters, digits, '-' and '/', so they need no escaping.
        var topologie = KodiereTopologieLinks(normalisiert.TopologieLinks);
        if (!string.IsNullOrWhiteSpace(topologie))
            felder.Add("X=" + topologie);
        // Quality 0 is not written, and a missing G decodes to 0, so both cases read back the
        // same.
        if (normalisiert.QualitaetProzent > 0)
            felder.Add("G=" + normalisiert.QualitaetProzent.ToString(CultureInfo.InvariantCulture));

        return string.Join(FeldTrennzeichen, felder);
    }

    public static bool VersucheDekodieren(string? text, out Fb2BakeKurzNutzlast bake, out string fehler)
    {
        bake = null!;
        fehler = "";

        if (string.IsNullOrWhiteSpace(text))
        {
            fehler = "Die FB2-BAKE-Nutzlast ist leer.";
            return false;
        }

        // Empty and padded fields are tolerated; a ';' inside a value cannot split it, because
        // KodiereFeld escapes it.
        var teile = text.Trim().Split(FeldTrennzeichen, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (teile.Length == 0 || !teile[0].Equals(Kennung, StringComparison.OrdinalIgnoreCase))
        {
            fehler = "Die FB2-BAKE-Nutzlast beginnt nicht mit " + Kennung + ".";
            return false;
        }

        // Keys are matched case-insensitively and a repeated key overwrites the earlier one.
        // Splitting is at the first '=', and fields with no '=' or with '=' first are ignored.
        var werte = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var feld in teile.Skip(1))
        {
            var gleich = feld.IndexOf('=', StringComparison.Ordinal);
            if (gleich > 0)
                werte[feld[..gleich]] = feld[(gleich + 1)..];
        }

        try
        {
            // Hole throws for a missing V, L, M or R; the catch below turns that into a false
            // result.
            var version = DekodiereFeld(Hole(werte, "V"));
            var locator = DekodiereFeld(Hole(werte, "L")).ToUpperInvariant();
            var modus = ParseInt(Hole(werte, "M"), "Modus");
            var nachbarn = DekodiereNachbarn(Hole(werte, "R"));
            var topologie = werte.TryGetValue("X", out var topologieText)
                ? DekodiereTopologieLinks(DekodiereFeld(topologieText))
                : Array.Empty<Fb2BakeTopologieLinkKurz>();
            var qualitaet = werte.TryGetValue("G", out var qualitaetText)
                ? Math.Clamp(ParseInt(qualitaetText, "Qualität"), 0, 100)
                : 0;

            // Runs the decoded record through the same normalisation as Kodiere, so encoding and
            // decoding again yields the same values.
            bake = Normalisiere(new Fb2BakeKurzNutzlast(
                version,
                locator,
                werte.TryGetValue("Q", out var qth) ? DekodiereFeld(qth) : "",
                werte.TryGetValue("N", out var name) ? DekodiereFeld(name) : "",
                werte.TryGetValue("T", out var trx) ? DekodiereFeld(trx) : "",
                werte.TryGetValue("A", out var antenne) ? DekodiereFeld(antenne) : "",
                modus,
                qualitaet,
                nachbarn,
                topologie));
            fehler = "";
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException)
        {
            bake = null!;
            fehler = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Classifies a received envelope in four steps: not a beacon, wrong envelope type, undecodable
    /// payload, or accepted. Only the accepted case returns the decoded beacon and a prepared mode
    /// command addressed from eigeneStation to the sender with antwortSequenznummer. Envelopes that
    /// are not beacons are shown in chat unless they are a broadcast; beacon envelopes are never
    /// shown in chat or forwarded.
    /// </summary>
    public static Fb2BakeEmpfangsBewertung BewerteEmpfang(
        Fb2Umschlag umschlag,
        string eigeneStation,
        ushort antwortSequenznummer,
        string kennung = "a")
    {
        ArgumentNullException.ThrowIfNull(umschlag);

        var normalisiert = Fb2UmschlagCodec.Normalisiere(umschlag);
        if (!normalisiert.IstBake)
        {
            return new Fb2BakeEmpfangsBewertung(
                IstBake: false,
                IstGueltig: false,
                ImChatAnzeigen: !normalisiert.IstRundruf,
                Weiterleiten: false,
                ModusAushandlungVorbereiten: false,
                Gegenstation: normalisiert.AbsenderRufzeichen,
                Bake: null,
                ModusAnfrage: null,
                Status: "FB2-BAKE-RX: kein BAKE-Umschlag.",
                Detail: "Ziel ist " + normalisiert.ZielRufzeichen + ".",
                NaechsteAktion: "Normalen Direkt- oder Mesh-Pfad auswerten.");
        }

        // A beacon is only accepted in an envelope of type "M"; any other type stops here.
        if (!normalisiert.Typ.Equals("M", StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2BakeEmpfangsBewertung(
                IstBake: true,
                IstGueltig: false,
                ImChatAnzeigen: false,
                Weiterleiten: false,
                ModusAushandlungVorbereiten: false,
                Gegenstation: normalisiert.AbsenderRufzeichen,
                Bake: null,
                ModusAnfrage: null,
                Status: "FB2-BAKE-RX: falscher Umschlagtyp.",
                Detail: "BAKE erwartet Typ M, empfangen wurde " + normalisiert.Typ + ".",
                NaechsteAktion: "Bake nur protokollieren und nicht weiterleiten.");
        }

        if (!VersucheDekodieren(normalisiert.Daten, out var bake, out var fehler) || bake is null)
        {
            return new Fb2BakeEmpfangsBewertung(
                IstBake: true,
                IstGueltig: false,
                ImChatAnzeigen: false,
                Weiterleiten: false,
                ModusAushandlungVorbereiten: false,
                Gegenstation: normalisiert.AbsenderRufzeichen,
                Bake: null,
                ModusAnfrage: null,
                Status: "FB2-BAKE-RX: Nutzlast ungültig.",
                Detail: fehler,
                NaechsteAktion: "Bake im Monitor zeigen, aber nicht für Nachbarlink oder Modusprobe verwenden.");
        }

        // The sender's mode number is clamped to 0–8 again, and kennung is passed into the command
        // unchanged.
        var modusAuftrag = new Fb2ModusKurzBefehl(
            '?',
            Math.Clamp(bake.ModusNummer, 0, 8),
            kennung);
        var modusProbe = Fb2UmschlagCodec.ErzeugeModusBefehl(
            antwortSequenznummer,
            eigeneStation,
            normalisiert.AbsenderRufzeichen,
            modusAuftrag);

        return new Fb2BakeEmpfangsBewertung(
            IstBake: true,
            IstGueltig: true,
            ImChatAnzeigen: false,
            Weiterleiten: false,
            ModusAushandlungVorbereiten: true,
            Gegenstation: normalisiert.AbsenderRufzeichen,
            Bake: bake,
            ModusAnfrage: modusProbe,
            Status: "FB2-BAKE-RX: Bake von " + normalisiert.AbsenderRufzeichen + " übernommen.",
            Detail: "Version " + bake.Version + ", Locator " + bake.Locator + ", " + bake.Nachbarn.Count + " gemeldete Nachbar(s). Direkte Modusprobe vorbereitet.",
            NaechsteAktion: "Mesh/Monitor/FB2L aktualisieren und Modusprobe direkt mit dem Bake-Absender einreihen.");
    }


    /// <summary>
    /// Shared cleanup used when encoding, decoding and building mesh links. Throws
    /// ArgumentException when V or L is blank after trimming. Clamps mode to 0–8 and qualities to
    /// 0–100, treats null lists as empty, and keeps the first neighbour for each callsign.
    /// </summary>
    public static Fb2BakeKurzNutzlast Normalisiere(Fb2BakeKurzNutzlast bake)
    {
        var version = BereinigeFreitext(bake.Version);
        var locator = BereinigeFreitext(bake.Locator).ToUpperInvariant();
        if (string.IsNullOrWhiteSpace(version))
            throw new ArgumentException("BAKE-Pflichtfeld V fehlt.");
        if (string.IsNullOrWhiteSpace(locator))
            throw new ArgumentException("BAKE-Pflichtfeld L fehlt.");

        var modusNummer = Math.Clamp(bake.ModusNummer, 0, 8);
        var nachbarn = (bake.Nachbarn ?? Array.Empty<Fb2BakeNachbarKurz>())
            .Where(nachbar => !string.IsNullOrWhiteSpace(nachbar.Rufzeichen))
            .Select(nachbar => new Fb2BakeNachbarKurz(
                NormalisiereRufzeichen(nachbar.Rufzeichen),
                Math.Clamp(nachbar.ModusNummer, 0, 8),
                Math.Clamp(nachbar.QualitaetProzent, 0, 100)))
            .DistinctBy(nachbar => nachbar.Rufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Order matters: blank ends are removed, callsigns normalised, and self-links removed
        // after normalisation, so "dl1abc>DL1ABC" is dropped. Then duplicates by direction are
        // removed, so A>B and B>A both stay. Finally the first two are kept.
        var topologieLinks = (bake.TopologieLinks ?? Array.Empty<Fb2BakeTopologieLinkKurz>())
            .Where(link => !string.IsNullOrWhiteSpace(link.VonRufzeichen) && !string.IsNullOrWhiteSpace(link.NachRufzeichen))
            .Select(link => new Fb2BakeTopologieLinkKurz(
                NormalisiereRufzeichen(link.VonRufzeichen),
                NormalisiereRufzeichen(link.NachRufzeichen),
                Math.Clamp(link.ModusNummer, 0, 8),
                Math.Clamp(link.QualitaetProzent, 0, 100),
                Math.Clamp(link.LatenzMs, 1, 30000),
                Math.Clamp(link.VerlustProzent, 0, 100),
                Math.Clamp(link.HopTiefe, 2, 6)))
            .Where(link => !link.VonRufzeichen.Equals(link.NachRufzeichen, StringComparison.OrdinalIgnoreCase))
            .DistinctBy(link => link.VonRufzeichen + ">" + link.NachRufzeichen, StringComparer.OrdinalIgnoreCase)
            .Take(MaximaleTopologieLinks)
            .ToArray();

        // The with-copy keeps any other property of the record unchanged.
        return bake with
        {
            Version = version,
            Locator = locator,
            Qth = BereinigeFreitext(bake.Qth),
            Name = BereinigeFreitext(bake.Name),
            Trx = BereinigeFreitext(bake.Trx),
            Antenne = BereinigeFreitext(bake.Antenne),
            ModusNummer = modusNummer,
            QualitaetProzent = Math.Clamp(bake.QualitaetProzent, 0, 100),
            Nachbarn = nachbarn,
            TopologieLinks = topologieLinks
        };
    }

    /// <summary>
    /// Returns a required field's raw text; a missing or whitespace-only value throws
    /// ArgumentException.
    /// </summary>
    private static string Hole(IReadOnlyDictionary<string, string> werte, string kuerzel)
    {
        if (!werte.TryGetValue(kuerzel, out var wert) || string.IsNullOrWhiteSpace(wert))
            throw new ArgumentException("BAKE-Pflichtfeld " + kuerzel + " fehlt.");
        return wert;
    }

    private static void FuegeOptionalHinzu(List<string> felder, string kuerzel, string wert)
    {
        if (!string.IsNullOrWhiteSpace(wert))
            felder.Add(kuerzel + "=" + KodiereFeld(wert));
    }

    /// <summary>
    /// Writes CALL:mode:quality entries joined by commas, e.g. "DL1ABC:3:80,DK2XY:0:55", or "-"
    /// when empty. Numbers are written as given; Kodiere supplies them already clamped.
    /// </summary>
    private static string KodiereNachbarn(IReadOnlyList<Fb2BakeNachbarKurz> nachbarn)
    {
        return nachbarn.Count == 0
            ? LeereListeKennung
            : string.Join(
                ListenTrennzeichen,
                nachbarn.Select(nachbar => $"{NormalisiereRufzeichen(nachbar.Rufzeichen)}:{nachbar.ModusNummer}:{nachbar.QualitaetProzent}"));
    }

    /// <summary>
    /// Writes FROM&gt;TO:mode:quality:latency:loss:hop entries joined by commas, e.g.
    /// "DL1ABC&gt;DK2XY:2:75:400:5:3", or an empty string when there are none.
    /// </summary>
    private static string KodiereTopologieLinks(IReadOnlyList<Fb2BakeTopologieLinkKurz> links)
    {
        return links.Count == 0
            ? ""
            : string.Join(
                ListenTrennzeichen,
                links.Select(link => $"{NormalisiereRufzeichen(link.VonRufzeichen)}>{NormalisiereRufzeichen(link.NachRufzeichen)}:{link.ModusNummer}:{link.QualitaetProzent}:{link.LatenzMs}:{link.VerlustProzent}:{link.HopTiefe}"));
    }

    /// <summary>
    /// Each entry needs exactly three colon parts, or a FormatException is thrown. Out-of-range
    /// numbers are clamped, not rejected. Entries whose callsign is empty after cleanup are
    /// dropped, and the first one of a callsign wins.
    /// </summary>
    private static IReadOnlyList<Fb2BakeNachbarKurz> DekodiereNachbarn(string text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Equals(LeereListeKennung, StringComparison.Ordinal))
            return Array.Empty<Fb2BakeNachbarKurz>();

        return text
            .Split(ListenTrennzeichen, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(eintrag =>
            {
                var teile = eintrag.Split(NachbarTrennzeichen);
                if (teile.Length != 3)
                    throw new FormatException("BAKE-Nachbareintrag " + eintrag + " ist ungültig.");
                return new Fb2BakeNachbarKurz(
                    NormalisiereRufzeichen(teile[0]),
                    Math.Clamp(ParseInt(teile[1], "Nachbarmodus"), 0, 8),
                    Math.Clamp(ParseInt(teile[2], "Nachbarqualität"), 0, 100));
            })
            .Where(nachbar => !string.IsNullOrWhiteSpace(nachbar.Rufzeichen))
            .DistinctBy(nachbar => nachbar.Rufzeichen, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private static IReadOnlyList<Fb2BakeTopologieLinkKurz> DekodiereTopologieLinks(string text)
    {
        if (string.IsNullOrWhiteSpace(text) || text.Equals(LeereListeKennung, StringComparison.Ordinal))
            return Array.Empty<Fb2BakeTopologieLinkKurz>();

        return text
            .Split(ListenTrennzeichen, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(eintrag =>
            {
                // Splits only at the first '>', so "A>B:2:75:400:5:3" yields "A" and
                // "B:2:75:400:5:3". The second part must then have six colon parts: the target
                // callsign and five numbers.
                var teile = eintrag.Split(TopologieLinkTrennzeichen, 2);
                if (teile.Length != 2)
                    throw new FormatException("BAKE-Topologielink " + eintrag + " ist ungültig.");
                var nachbarn = teile[1].Split(NachbarTrennzeichen);
                if (nachbarn.Length != 6)
                    throw new FormatException("BAKE-Topologielink " + eintrag + " ist unvollständig.");
                // Uses the same ranges as Normalisiere: mode 0–8, quality and loss 0–100, latency
                // 1–30000, hop depth 2–6.
                return new Fb2BakeTopologieLinkKurz(
                    NormalisiereRufzeichen(teile[0]),
                    NormalisiereRufzeichen(nachbarn[0]),
                    Math.Clamp(ParseInt(nachbarn[1], "Topologiemodus"), 0, 8),
                    Math.Clamp(ParseInt(nachbarn[2], "Topologiequalität"), 0, 100),
                    Math.Clamp(ParseInt(nachbarn[3], "Topologielatenz"), 1, 30000),
                    Math.Clamp(ParseInt(nachbarn[4], "Topologieverlust"), 0, 100),
                    Math.Clamp(ParseInt(nachbarn[5], "Topologie-Hop-Tiefe"), 2, 6));
            })
            .Where(link => !string.IsNullOrWhiteSpace(link.VonRufzeichen)
                           && !string.IsNullOrWhiteSpace(link.NachRufzeichen)
                           && !link.VonRufzeichen.Equals(link.NachRufzeichen, StringComparison.OrdinalIgnoreCase))
            .DistinctBy(link => link.VonRufzeichen + ">" + link.NachRufzeichen, StringComparer.OrdinalIgnoreCase)
            .Take(MaximaleTopologieLinks)
            .ToArray();
    }

    /// <summary>
    /// Parses with the invariant culture and NumberStyles.Integer, which allows surrounding
    /// whitespace and a leading sign. A failure throws FormatException naming the field.
    /// </summary>
    private static int ParseInt(string text, string feld)
    {
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var wert))
            throw new FormatException("BAKE-Feld " + feld + " ist keine Zahl.");
        return wert;
    }

    /// <summary>
    /// Trims and then replaces '%' first, so the escapes added afterwards are not escaped again.
    /// Example: "50%;A" becomes "50%25%3BA".
    /// </summary>
    private static string KodiereFeld(string text)
    {
        return BereinigeFreitext(text)
            .Replace("%", "%25", StringComparison.Ordinal)
            .Replace(";", "%3B", StringComparison.Ordinal)
            .Replace(",", "%2C", StringComparison.Ordinal)
            .Replace(":", "%3A", StringComparison.Ordinal)
            .Replace("|", "%7C", StringComparison.Ordinal)
            .Replace("=", "%3D", StringComparison.Ordinal);
    }

    /// <summary>
    /// Reverses KodiereFeld, matching hex case-insensitively and replacing "%25" last, so "%253B"
    /// decodes to "%3B" rather than ";". Null becomes "".
    /// </summary>
    private static string DekodiereFeld(string text)
    {
        return (text ?? "")
            .Replace("%3D", "=", StringComparison.OrdinalIgnoreCase)
            .Replace("%7C", "|", StringComparison.OrdinalIgnoreCase)
            .Replace("%3A", ":", StringComparison.OrdinalIgnoreCase)
            .Replace("%2C", ",", StringComparison.OrdinalIgnoreCase)
            .Replace("%3B", ";", StringComparison.OrdinalIgnoreCase)
            .Replace("%25", "%", StringComparison.OrdinalIgnoreCase);
    }

    private static string BereinigeFreitext(string? text) => (text ?? "").Trim();

    /// <summary>
    /// Trims, uppercases, keeps only letters, digits, '-' and '/', and cuts the result to twelve
    /// characters. Example: " dl1abc/p " becomes "DL1ABC/P". Null becomes "".
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen)
    {
        var bereinigt = new string((rufzeichen ?? "")
            .Trim()
            .ToUpperInvariant()
            .Where(zeichen => char.IsLetterOrDigit(zeichen) || zeichen is '-' or '/')
            .Take(MaximaleRufzeichenlaenge)
            .ToArray());
        return string.IsNullOrWhiteSpace(bereinigt) ? "" : bereinigt;
    }
}
