/*
 * Runs a local automatic round trip with no hardware or network. Station A encodes a packet frame
 * to B and opens its outgoing QSO state. B checks the frame and decides whether to queue an
 * automatic reply. An "OK" acknowledgment frame is then built back to A, decoded, and checked
 * against A's state. The result holds every stage reached; stages after an early stop are null. A
 * second method combines that result with a practice-start assessment and four operator flags to
 * decide whether the auto QSO is runnable.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>Ergebnis des lokalen direkten Automatikrundlaufs.</summary>
public sealed record Fb2DirektAutomatikRundlaufErgebnis(
    bool Bestanden,
    string Status,
    string Detail,
    Fb2Rahmen? PaketRahmen,
    Fb2DirektRxBewertung? StationBRx,
    Fb2DirektAutomatikAntwortEntscheidung? StationBAutomatik,
    Fb2Rahmen? RueckmeldeRahmen,
    Fb2MvpRueckmeldungInhalt? RueckmeldeInhalt,
    Fb2DirektRxBewertung? StationARx);

/// <summary>Eingangslage für die Bewertung eines Station-A→Station-B-Auto-QSO.</summary>
public sealed record Fb2DirektAutoQsoLage(
    Fb2ZweiStationenPraxisstartBewertung Praxisstart,
    Fb2DirektAutomatikRundlaufErgebnis Rundlauf,
    bool StationANutzauftragNurAusWarteschlange,
    bool StationBAntwortNurAusWarteschlange,
    bool RxNachTxWiederAktiv,
    bool KeinManuellerPttEingriff);

/// <summary>Bewertung der Auto-QSO-Lauffähigkeit.</summary>
public sealed record Fb2DirektAutoQsoBewertung(
    bool IstLauffaehig,
    string Status,
    string Detail,
    string NaechsteAktion,
    IReadOnlyList<string> OffenePunkte);

/// <summary>
/// Lokaler Auto-OK-Rundlauf A→B→A→Abschluss ohne Hardware oder Netzwerk.
/// Diese Prüfung bestätigt die Paket- und QSO-Verträge.
/// </summary>
public static class Fb2DirektAutomatikRundlauf
{
    public static Fb2DirektAutomatikRundlaufErgebnis FuehreAus(
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht)
    {
        // A null message becomes an empty payload, and the text is sent as UTF-8 bytes.
        var paketRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modus,
            sequenznummer,
            stationA,
            stationB,
            System.Text.Encoding.UTF8.GetBytes(nachricht ?? string.Empty));
        // A's state is started from the same frame with the current UTC time. It is kept and
        // passed to BewerteRx at the end, so the acknowledgment is judged against this open QSO.
        Fb2DirektQsoZustand stationAZustand = Fb2DirektQsoPruefung.BeginneAusgehendesQso(paketRahmen, DateTimeOffset.UtcNow);

        // B evaluates the frame with no prior QSO state (null), as a receiver meeting this
        // exchange for the first time.
        Fb2DirektRxBewertung stationBRx = Fb2DirektQsoPruefung.BewerteRx(null, paketRahmen, stationB);
        Fb2DirektAutomatikAntwortEntscheidung stationBAutomatik =
            Fb2DirektAutomatikAntwortPruefung.Bewerte(paketRahmen, stationB);
        // Both checks must agree. If either one refuses, the run stops here, and Detail joins both
        // explanations separated by a space.
        if (!stationBRx.SollAntwortVorbereiten || !stationBAutomatik.SollAntwortEinreihen)
        {
            return new Fb2DirektAutomatikRundlaufErgebnis(
                false,
                "Rundlauf gesperrt: Station B bereitet kein Auto-OK vor.",
                $"{stationBRx.Detail} {stationBAutomatik.Begruendung}",
                paketRahmen,
                stationBRx,
                stationBAutomatik,
                null,
                null,
                null);
        }

        // The acknowledgment is derived from the original packet frame, with sender and recipient
        // swapped (B to A), and requests queue automation.
        var rueckmeldeRahmen = Fb2DirektRueckmeldungRahmen.Erzeuge(
            paketRahmen,
            Fb2MvpRueckmeldungArt.Ack,
            stationB,
            stationA,
            "OK",
            warteschlangenAutomatik: true);

        // The run also stops if decoding reports success but yields null content; the decoder's
        // error text becomes Detail.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(
                rueckmeldeRahmen,
                out Fb2MvpRueckmeldungInhalt? rueckmeldeInhalt,
                out string rueckmeldeFehler) ||
            rueckmeldeInhalt is null)
        {
            return new Fb2DirektAutomatikRundlaufErgebnis(
                false,
                "Rundlauf gesperrt: Auto-OK ist nicht dekodierbar.",
                rueckmeldeFehler,
                paketRahmen,
                stationBRx,
                stationBAutomatik,
                rueckmeldeRahmen,
                null,
                null);
        }

        Fb2DirektRxBewertung stationARx = Fb2DirektQsoPruefung.BewerteRx(
            stationAZustand,
            rueckmeldeRahmen,
            stationA);

        // All three conditions are needed: A's category is Ok, A's QSO is marked closed, and the
        // decoded acknowledgment does not report automation as locked, even though the frame was
        // built with queue automation requested.
        bool bestanden = stationARx.Kategorie == Fb2DirektRxKategorie.Ok &&
                         stationARx.Zustand.Abgeschlossen &&
                         !rueckmeldeInhalt.AutomatikGesperrt;
        string status = bestanden
            ? "Rundlauf bestanden: A→B, Auto-OK B→A und QSO-Abschluss sind konsistent."
            : "Rundlauf gesperrt: Auto-OK schließt das QSO nicht sauber ab.";
        // Detail names the sequence, the mode's display name, the automation flag ("gesperrt" or
        // "Warteschlange") and A's RX category.
        return new Fb2DirektAutomatikRundlaufErgebnis(
            bestanden,
            status,
            $"Sequenz {sequenznummer}, {Fb2ModusKatalog.Hole(modus).AnzeigeName}, Auto-OK Automatik={(rueckmeldeInhalt.AutomatikGesperrt ? "gesperrt" : "Warteschlange")}, A-RX {stationARx.Kategorie}.",
            paketRahmen,
            stationBRx,
            stationBAutomatik,
            rueckmeldeRahmen,
            rueckmeldeInhalt,
            stationARx);
    }

    public static Fb2DirektAutoQsoBewertung BewerteAutoQso(Fb2DirektAutoQsoLage lage)
    {
        // The record and both nested records are checked first, because their properties are read
        // below.
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Praxisstart);
        ArgumentNullException.ThrowIfNull(lage.Rundlauf);
        var offen = new List<string>();
        // A blank or whitespace text becomes "offener Punkt", so every failed condition adds a
        // non-empty entry.
        void FuegeWennFalsch(bool bedingung, string punkt)
        {
            if (!bedingung)
            {
                offen.Add(string.IsNullOrWhiteSpace(punkt) ? "offener Punkt" : punkt);
            }
        }
        // The order of these checks matters: the first failure becomes NaechsteAktion. For
        // example, if the practice start is ready but the round trip failed, the next action is
        // the round trip's Detail.
        FuegeWennFalsch(lage.Praxisstart.IstBereit, lage.Praxisstart.NaechsteAktion);
        FuegeWennFalsch(lage.Rundlauf.Bestanden, lage.Rundlauf.Detail);
        FuegeWennFalsch(lage.StationANutzauftragNurAusWarteschlange, "Station A muss das Nutzpaket ausschließlich aus der Warteschlange senden.");
        FuegeWennFalsch(lage.StationBAntwortNurAusWarteschlange, "Station B muss OK oder Wiederholen ausschließlich aus der Warteschlange senden.");
        FuegeWennFalsch(lage.RxNachTxWiederAktiv, "RX muss nach jeder Aussendung automatisch wieder aktiv sein.");
        FuegeWennFalsch(lage.KeinManuellerPttEingriff, "Manuelle PTT-Eingriffe sind im Auto-QSO nicht zulässig.");
        if (offen.Count > 0)
        {
            // OffenePunkte holds every failed condition, and Detail reports how many there are
            // along with both status texts.
            return new Fb2DirektAutoQsoBewertung(
                false,
                "FB2-Direkt-Auto-QSO noch nicht lauffähig.",
                $"{offen.Count} offene Punkte. Praxisstart: {lage.Praxisstart.Status}. Rundlauf: {lage.Rundlauf.Status}",
                offen[0],
                offen);
        }
        // The runnable case returns an empty list, and its next action points to a field test with
        // real hardware.
        return new Fb2DirektAutoQsoBewertung(
            true,
            "FB2-Direkt-Auto-QSO lauffähig.",
            lage.Rundlauf.Status + " Nutzpaket, Auto-OK, Rückweg, QSO-Abschluss und RX-nach-TX sind konsistent; Nutzer senden nur in die Warteschlange.",
            "Diesen Ablauf mit echter Hardware, niedriger Leistung und aktivem Feldtestprotokoll durchführen.",
            Array.Empty<string>());
    }
}
