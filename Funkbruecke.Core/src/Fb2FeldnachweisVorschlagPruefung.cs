/*
 * Builds field proof proposals from an FB2 exchange. ErzeugeAusOk checks that a sent packet frame,
 * a decoded OK reply and the control frame that carried it belong together. It then fills a
 * QsoBestaetigt proof from the packet header and rates it with Fb2FeldnachweisPruefung.Bewerte.
 * Fb2FeldnachweisAusAbnahme.Erzeuge starts from a hardware TX/RX acceptance and stops early on a
 * failed acceptance, missing frames or an undecodable reply. Otherwise it calls ErzeugeAusOk with
 * the real-link flag set and derives a neighbour link through ErzeugeNachbarlink. Every result
 * carries status, detail and next-action text; the proof and link are null where a step stopped
 * early.
 */
using System;

namespace Funkbruecke.Core.Kern;

public static class Fb2FeldnachweisVorschlagPruefung
{
    public static Fb2FeldnachweisVorschlag ErzeugeAusOk(
        Fb2Rahmen paketRahmen,
        Fb2MvpRueckmeldungInhalt rueckmeldung,
        Fb2Rahmen steuerRahmen,
        string frequenz,
        string betriebsart,
        DateTimeOffset erfasstAm,
        bool echteFunkstrecke,
        bool testleitungBestaetigt,
        string quelle,
        string bemerkung)
    {
        ArgumentNullException.ThrowIfNull(paketRahmen);
        ArgumentNullException.ThrowIfNull(rueckmeldung);
        ArgumentNullException.ThrowIfNull(steuerRahmen);

        // An empty string means every pairing check passed; any other text is the first mismatch
        // found.
        var pruefung = PruefePaarung(paketRahmen, rueckmeldung, steuerRahmen);
        if (!string.IsNullOrWhiteSpace(pruefung))
        {
            return new Fb2FeldnachweisVorschlag(
                false,
                "FB2-Feldnachweis: kein passendes QSO.",
                pruefung,
                "Paket, OK-Rahmen, Sequenz und CRC erneut prüfen.",
                null);
        }

        // The mode short name is looked up in the mode catalogue by the packet header's mode
        // value.
        var modus = Fb2ModusKatalog.Hole(paketRahmen.Kopf.Modus).Kurzname;
        // The result is fixed to QsoBestaetigt because the pairing already succeeded. Stations,
        // sequence number and both checksums are taken from the packet header. Blank frequency,
        // operating mode, source and remark are replaced by placeholder text.
        var nachweis = new Fb2Feldnachweis(
            ErzeugeNachweisId(erfasstAm, paketRahmen.Kopf.Sequenznummer),
            erfasstAm,
            paketRahmen.Kopf.Absender,
            paketRahmen.Kopf.Empfaenger,
            string.IsNullOrWhiteSpace(frequenz) ? "Frequenz unbekannt" : frequenz.Trim(),
            string.IsNullOrWhiteSpace(betriebsart) ? "Betriebsart unbekannt" : betriebsart.Trim(),
            modus,
            paketRahmen.Kopf.Sequenznummer,
            paketRahmen.Kopf.KopfPruefsumme,
            paketRahmen.Kopf.NutzdatenPruefsumme,
            Fb2FeldnachweisErgebnis.QsoBestaetigt,
            echteFunkstrecke,
            testleitungBestaetigt,
            string.IsNullOrWhiteSpace(quelle) ? "FB2-Direkt-QSO" : quelle.Trim(),
            string.IsNullOrWhiteSpace(bemerkung) ? "FB2-Paket und passendes OK wurden zugeordnet." : bemerkung.Trim());

        var bewertung = Fb2FeldnachweisPruefung.Bewerte(nachweis);
        // The status text distinguishes a mesh-ready proof from one that still lacks the real-link
        // flag or the test-lead confirmation.
        return new Fb2FeldnachweisVorschlag(
            true,
            bewertung.IstMeshTauglich ? "FB2-Feldnachweis speicherbereit und mesh-tauglich." : "FB2-Feldnachweis technisch passend, Bestätigung offen.",
            bewertung.Detail,
            bewertung.NaechsteAktion,
            nachweis);
    }

    /// <summary>
    /// The checks run in order and return at the first mismatch. Call signs are compared
    /// case-insensitively. The OK must repeat the packet's direction. The control frame must run
    /// the opposite way: for a packet DL1ABC to DK2XY, it must come from DK2XY to DL1ABC.
    /// </summary>
    private static string PruefePaarung(Fb2Rahmen paketRahmen, Fb2MvpRueckmeldungInhalt rueckmeldung, Fb2Rahmen steuerRahmen)
    {
        if (paketRahmen.Kopf.Art != Fb2RahmenArt.Paket) return "Der Ausgangsrahmen ist kein FB2-Paket.";
        if (steuerRahmen.Kopf.Art != Fb2RahmenArt.Steuerung) return "Der Rückweg ist kein FB2-Steuerrahmen.";
        if (rueckmeldung.Art != Fb2MvpRueckmeldungArt.Ack) return "Die Rückmeldung ist kein OK.";
        if (rueckmeldung.Sequenznummer != paketRahmen.Kopf.Sequenznummer) return "Sequenznummer von Paket und OK passt nicht zusammen.";
        if (!rueckmeldung.OriginalAbsender.Equals(paketRahmen.Kopf.Absender, StringComparison.OrdinalIgnoreCase)
            || !rueckmeldung.OriginalEmpfaenger.Equals(paketRahmen.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase))
        {
            return "Originalrichtung im OK passt nicht zum Paket.";
        }

        // The payload checksum echoed in the OK must equal the packet header's, so an OK for a
        // different payload with the same sequence is rejected.
        if (rueckmeldung.NutzdatenPruefsumme != paketRahmen.Kopf.NutzdatenPruefsumme) return "Nutzdaten-CRC im OK passt nicht zum Paket.";
        if (!steuerRahmen.Kopf.Absender.Equals(paketRahmen.Kopf.Empfaenger, StringComparison.OrdinalIgnoreCase)
            || !steuerRahmen.Kopf.Empfaenger.Equals(paketRahmen.Kopf.Absender, StringComparison.OrdinalIgnoreCase))
        {
            return "Richtung des OK-Steuerrahmens passt nicht zur Gegenstation.";
        }

        return string.Empty;
    }

    /// <summary>
    /// The capture time is converted to UTC, so the same moment yields the same ID whatever its
    /// offset. Sequence 7 is padded to "0007".
    /// </summary>
    private static string ErzeugeNachweisId(DateTimeOffset erfasstAm, ushort sequenznummer)
        => $"FB2-FELD-{erfasstAm.UtcDateTime:yyyyMMdd-HHmmss}-{sequenznummer:0000}";
}

/// <summary>
/// On every early exit DarfSpeichern and IstNachbarlink are false and Nachbarlink is null.
/// </summary>
public sealed record Fb2FeldnachweisAbnahmeVorschlag(
    bool DarfSpeichern,
    bool IstNachbarlink,
    string Status,
    string Detail,
    string NaechsteAktion,
    Fb2FeldnachweisVorschlag Feldnachweis,
    Fb2NachbarFeldnachweis? Nachbarlink);

public static class Fb2FeldnachweisAusAbnahme
{
    public static Fb2FeldnachweisAbnahmeVorschlag Erzeuge(
        Fb2HardwareTxRxAbnahmeLage lage,
        Fb2HardwareTxRxAbnahmeErgebnis abnahme,
        string frequenz,
        string betriebsart,
        DateTimeOffset erfasstAm,
        bool testleitungBestaetigt,
        string bemerkung)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(abnahme);

        // A failed acceptance passes on the acceptance's own detail and next action unchanged.
        if (!abnahme.IstBestanden)
        {
            var vorschlag = new Fb2FeldnachweisVorschlag(
                false,
                "FB2-Feldnachweis aus Abnahme gesperrt.",
                abnahme.Detail,
                abnahme.NaechsteAktion,
                null);

            return new Fb2FeldnachweisAbnahmeVorschlag(false, false, vorschlag.Status, vorschlag.Detail, vorschlag.NaechsteAktion, vorschlag, null);
        }

        if (lage.GesendeterPaketrahmen is null || lage.EmpfangeneRueckmeldung is null)
        {
            var vorschlag = new Fb2FeldnachweisVorschlag(
                false,
                "FB2-Feldnachweis aus Abnahme unvollständig.",
                "Paketrahmen oder Rückmeldung fehlen.",
                "Paketrahmen und OK-Rückmeldung aus der Abnahme sichern.",
                null);

            return new Fb2FeldnachweisAbnahmeVorschlag(false, false, vorschlag.Status, vorschlag.Detail, vorschlag.NaechsteAktion, vorschlag, null);
        }

        // The received reply frame is decoded into OK content; a false result or a null value
        // stops here with the decoder's message as detail.
        if (!Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(lage.EmpfangeneRueckmeldung, out var rueckmeldung, out var dekodierMeldung) || rueckmeldung is null)
        {
            var vorschlag = new Fb2FeldnachweisVorschlag(
                false,
                "FB2-Feldnachweis aus Abnahme ohne gültige Rückmeldung.",
                dekodierMeldung,
                "OK-Rückmeldung erneut dekodieren.",
                null);

            return new Fb2FeldnachweisAbnahmeVorschlag(false, false, vorschlag.Status, vorschlag.Detail, vorschlag.NaechsteAktion, vorschlag, null);
        }

        // The received reply frame doubles as the control frame for the direction check. The
        // real-link flag is passed as true because the data comes from a hardware acceptance. A
        // blank remark gets acceptance-specific default text instead of ErzeugeAusOk's generic
        // one.
        var feldvorschlag = Fb2FeldnachweisVorschlagPruefung.ErzeugeAusOk(
            lage.GesendeterPaketrahmen,
            rueckmeldung,
            lage.EmpfangeneRueckmeldung,
            frequenz,
            betriebsart,
            erfasstAm,
            true,
            testleitungBestaetigt,
            "FB2-Hardware-TX/RX-Abnahme",
            string.IsNullOrWhiteSpace(bemerkung) ? "Abnahme bestätigte Paket, Gegenstations-RX, OK und RX-nach-TX." : bemerkung);

        // A null proof means the pairing in ErzeugeAusOk failed, so no neighbour link can be
        // built.
        if (feldvorschlag.Nachweis is null)
        {
            return new Fb2FeldnachweisAbnahmeVorschlag(
                false,
                false,
                feldvorschlag.Status,
                feldvorschlag.Detail,
                feldvorschlag.NaechsteAktion,
                feldvorschlag,
                null);
        }

        var nachbarlink = Fb2FeldnachweisPruefung.ErzeugeNachbarlink(feldvorschlag.Nachweis);
        // With the real-link flag fixed to true, the neighbour link is approved when the test lead
        // has confirmed the proof and Bewerte's mandatory checks pass.
        var darfSpeichern = feldvorschlag.IstTechnischPassend && nachbarlink.IstNachbarlink;
        var status = darfSpeichern
            ? "FB2-Feldnachweis aus Abnahme speicherbereit."
            : "FB2-Feldnachweis aus Abnahme wartet auf Bestätigung.";
        var detail = darfSpeichern
            ? feldvorschlag.Detail + " " + nachbarlink.Detail
            : feldvorschlag.Detail + " " + nachbarlink.Detail;
        // If saving is not allowed, the next action comes from the neighbour link, which takes it
        // from Bewerte.
        var naechsteAktion = darfSpeichern
            ? "Feldnachweis speichern und Nachbarlink für Mesh-Freigaben verwenden."
            : nachbarlink.NaechsteAktion;

        return new Fb2FeldnachweisAbnahmeVorschlag(
            darfSpeichern,
            nachbarlink.IstNachbarlink,
            status,
            detail,
            naechsteAktion,
            feldvorschlag,
            nachbarlink);
    }
}

/// <summary>
/// Describes a direct mesh neighbour found from one proof. Hinweg and Rueckweg are "A -&gt; B"
/// strings. ErzeugeNachbarlink sets IstBidirektional to the same value as IstNachbarlink.
/// </summary>
public sealed record Fb2NachbarFeldnachweis(
    bool IstNachbarlink,
    bool IstBidirektional,
    string EigeneStation,
    string NachbarStation,
    string Hinweg,
    string Rueckweg,
    string Modus,
    DateTimeOffset ErfasstAm,
    string Status,
    string Detail,
    string NaechsteAktion);
