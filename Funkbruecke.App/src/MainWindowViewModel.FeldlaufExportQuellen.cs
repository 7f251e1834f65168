/*
 * Turns field-test results into export sources. Each method either calls a generator on the view
 * model or reads the stored FB2 MVP acceptance protocols. It then flattens the resulting points,
 * steps or fields into one line joined by " · " and wraps a fixed package name, status, summary,
 * detail text and next action into a FunkbrueckeFeldtestExportQuelle. The methods do not depend on
 * each other and can be called in any order. Only the two protocol-based methods read shared
 * state: the acceptance-protocol store and its folder.
 */
using System.Linq;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Builds the export source from the current acceptance result. The status comes from mapping
    /// the traffic-light value through ErmittleFeldtestStatusAusAmpel, not from a status field of
    /// the result.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeFb2MvpFeldtestAbnahmeExportQuelle()
    {
        var ergebnis = ErzeugeFb2MvpFeldtestAbnahmeErgebnis();
        // Each point renders as "Nummer Bereich Status: Bewertung; nächste Aktion ...", and points
        // are joined with " · ". With no points this is empty, so the detail text below ends in a
        // trailing " · ".
        var punkte = string.Join(" · ", ergebnis.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}: {punkt.Bewertung}; nächste Aktion {punkt.NaechsteAktion}"));
        var paketname = "v0.9.178-FB2-MVP-Feldtest-Abnahme";
        var status = ErmittleFeldtestStatusAusAmpel(ergebnis.Ampel);
        // The summary gets "Abnahme bereit." or "Abnahme offen." appended, depending on
        // AbnahmeBereit.
        var kurzfassung = ergebnis.Kurzfassung + " Abnahme " + (ergebnis.AbnahmeBereit ? "bereit" : "offen") + ".";
        return new FunkbrueckeFeldtestExportQuelle(paketname, status, kurzfassung, $"Ampel {ergebnis.Ampel} · QSO-Protokollpflicht {(ergebnis.QsoProtokollPflichtErfuellt ? "erfüllt" : "offen")} · {punkte}", ergebnis.NaechsteAktion);
    }

    /// <summary>
    /// Reports the saved acceptance protocols by re-checking the newest one. It asks the store for
    /// an overview limited to 12 entries; the count in the summary is whatever that call returns.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeFb2MvpFeldtestAbnahmeProtokollHistorieExportQuelle()
    {
        var eintraege = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(12);
        // Without any saved protocol there is nothing to check, so a "Warnung" source is returned
        // that names the folder where protocols are expected.
        if (eintraege.Count == 0)
        {
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.181-FB2-MVP-Abnahme-Protokoll-Prüfung",
                "Warnung",
                "noch kein FB2-MVP-Abnahme-Protokoll",
                "Ordner " + _fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner,
                "FB2-MVP-Feldtest-Abnahme prüfen und Abnahme-Protokoll speichern.");
        }

        // Treats the first overview entry as the newest; the ordering is whatever LadeUebersicht
        // returns.
        var neuestes = eintraege[0];
        // The JSON file of that entry is checked again here rather than trusting stored state. The
        // check's own Status becomes the export status.
        var pruefung = PruefeFb2MvpFeldtestAbnahmeProtokollDatei(neuestes.JsonPfad);
        // Take(8) is applied after formatting, so only the first eight check points appear. For
        // example, with 11 points the last three are dropped without any marker.
        var punkte = string.Join(" · ", pruefung.Punkte.Select(punkt => $"{punkt.Nummer} {punkt.Bereich} {punkt.Status}").Take(8));
        var paketname = "v0.9.181-FB2-MVP-Abnahme-Protokoll-Prüfung";
        var status = pruefung.Status;
        // N0 formats the count with culture-dependent digit grouping, e.g. 3 gives "3", 1200 gives
        // "1,200" or "1.200".
        var kurzfassung = $"{eintraege.Count:N0} Abnahme-Protokoll(e) vorhanden; neuestes Protokoll {pruefung.Status}";

        // In the detail text the creation time is converted to local time and printed to the
        // second. The checksum is printed as uppercase hex padded to at least four digits, e.g.
        // 255 gives "00FF".
        return new FunkbrueckeFeldtestExportQuelle(
            paketname,
            status,
            kurzfassung,
            $"Neuester Nachweis {neuestes.ProtokollId} · {neuestes.ErstelltAm.ToLocalTime():yyyy-MM-dd HH:mm:ss} · {neuestes.Stationspaar} · {neuestes.ModusName} · Auftrag {neuestes.Auftragskennung} · QSO {neuestes.QsoProtokollId} · CRC {neuestes.ProtokollPruefsumme:X4} · Prüfung: {pruefung.Kurzfassung} · Punkte: {punkte} · Ordner {_fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner}",
            pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Simulates the check scenarios against the newest saved protocol. Only that one entry is
    /// needed, so the overview is requested with a limit of 1.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeFb2MvpFeldtestAbnahmeProtokollPrueffaelleExportQuelle()
    {
        var eintraege = _fb2MvpFeldtestAbnahmeProtokollSpeicher.LadeUebersicht(1);
        if (eintraege.Count == 0)
        {
            return new FunkbrueckeFeldtestExportQuelle(
                "v0.9.182-FB2-MVP-Abnahme-Protokoll-Prüffälle",
                "Warnung",
                "noch kein FB2-MVP-Abnahme-Protokoll für Prüffälle",
                "Ordner " + _fb2MvpFeldtestAbnahmeProtokollSpeicher.Ordner,
                "FB2-MVP-Feldtest-Abnahme prüfen, Abnahme-Protokoll speichern und Prüffälle simulieren.");
        }

        var neuestes = eintraege[0];
        // Scenarios are built from the newest protocol's JSON file; each reports an expected
        // status, the status actually read, and counts of blocks and warnings.
        var szenarien = ErzeugeFb2MvpFeldtestAbnahmeProtokollPruefszenarien(neuestes.JsonPfad);
        var erfuellt = szenarien.Count(szenario => szenario.ErwartungErfuellt);
        // "OK" only if every scenario meets its expectation; a single miss gives "Sperre". With
        // zero scenarios 0 equals 0, so the status is "OK".
        var status = erfuellt == szenarien.Count ? "OK" : "Sperre";
        var punkte = string.Join(" · ", szenarien.Select(szenario => $"{szenario.Name} erwartet {szenario.ErwarteterStatus}, gelesen {szenario.Status}, Sperren {szenario.Sperren}, Warnungen {szenario.Warnungen}"));

        // The next action depends on the status: take the scenarios over as a backup, or
        // regenerate the protocols and repeat the scenarios.
        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.182-FB2-MVP-Abnahme-Protokoll-Prüffälle",
            status,
            $"{erfuellt}/{szenarien.Count} simulierte Abnahme-Protokoll-Prüffälle erfüllen die Erwartung.",
            $"Neuester Nachweis {neuestes.ProtokollId} · {neuestes.Stationspaar} · Auftrag {neuestes.Auftragskennung} · Sequenz {neuestes.Sequenznummer} · Prüffälle: {punkte} · rein lokal/passiv.",
            status == "OK"
                ? "Prüffälle als Feldtestpaket-Sicherung übernehmen."
                : "Abnahme-Protokoll, QSO-Protokoll und Anlagen neu erzeugen und Prüffälle wiederholen.");
    }

    /// <summary>
    /// Wraps the check-off plan. An empty point list is replaced by a fixed text so the detail is
    /// never blank. Nummer:00 pads to two digits, e.g. 7 becomes "07".
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufAbhakplanExportQuelle()
    {
        var plan = ErzeugeFeldtestBetaFolgebelegFeldlaufAbhakplan();
        var punkte = plan.Punkte.Count == 0
            ? "Keine Feldlauf-Abhakpunkte vorhanden."
            : string.Join(" · ", plan.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: {punkt.Abhakpunkt} Nachweisziel {punkt.Nachweisziel}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.19-Folgebeleg-Feldlauf-Abhakplan",
            plan.Status,
            plan.Kurzfassung,
            punkte,
            plan.NaechsteAktion);
    }

    /// <summary>
    /// Same pattern as the check-off plan, but for evidence preparation; each point carries target
    /// case, target input field and prepared text.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufNachweisVorbereitungExportQuelle()
    {
        var vorbereitung = ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisVorbereitung();
        var punkte = vorbereitung.Punkte.Count == 0
            ? "Keine Feldlauf-Nachweisvorbereitung vorhanden."
            : string.Join(" · ", vorbereitung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: Ziel {punkt.ZielMehrstationsfall}, Feld {punkt.ZielEingabefeld}, Text {punkt.VorbereiteterText}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.20-Folgebeleg-Feldlauf-Nachweisvorbereitung",
            vorbereitung.Status,
            vorbereitung.Kurzfassung,
            punkte,
            vorbereitung.NaechsteAktion);
    }

    /// <summary>
    /// Same pattern for the evidence comparison; each point adds the found status and the
    /// comparison note.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufNachweisAbgleichExportQuelle()
    {
        var abgleich = ErzeugeFeldtestBetaFolgebelegFeldlaufNachweisAbgleich();
        var punkte = abgleich.Punkte.Count == 0
            ? "Keine Feldlauf-Nachweise abgeglichen."
            : string.Join(" · ", abgleich.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Abschnitt} {punkt.Status}: Ziel {punkt.ZielMehrstationsfall}, Feld {punkt.ZielEingabefeld}, Befund {punkt.GefundenerStatus}, Abgleich {punkt.Abgleichnotiz}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.21-Folgebeleg-Feldlauf-Nachweisabgleich",
            abgleich.Status,
            abgleich.Kurzfassung,
            punkte,
            abgleich.NaechsteAktion);
    }

    /// <summary>
    /// With no steps, schritte falls back to Startbefehl. Because the detail is Startbefehl + " · "
    /// + schritte, the start command then appears twice.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufStartauftragExportQuelle()
    {
        var auftrag = ErzeugeFeldtestBetaFolgebelegFeldlaufStartauftrag();
        var schritte = auftrag.SchritteListe.Count == 0
            ? auftrag.Startbefehl
            : string.Join(" · ", auftrag.SchritteListe.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase} {schritt.Status}: Handlung {schritt.Bedienhandlung}, Sicherheit {schritt.Sicherheitsregel}, Nachweis {schritt.NachweisNachDemLauf}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.22-Folgebeleg-Feldlauf-Startauftrag",
            auftrag.Status,
            auftrag.Kurzfassung,
            auftrag.Startbefehl + " · " + schritte,
            auftrag.NaechsteAktion);
    }

    /// <summary>
    /// Empty points fall back to Kanallage, which is also the detail prefix, so it then appears
    /// twice.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufHorchfensterbelegExportQuelle()
    {
        var horchfensterbeleg = ErzeugeFeldtestBetaFolgebelegFeldlaufHorchfensterbeleg();
        var punkte = horchfensterbeleg.Punkte.Count == 0
            ? horchfensterbeleg.Kanallage
            : string.Join(" · ", horchfensterbeleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund}, Pflicht {punkt.Pflicht}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.23-Folgebeleg-Feldlauf-Horchfensterbeleg",
            horchfensterbeleg.Status,
            horchfensterbeleg.Kurzfassung,
            horchfensterbeleg.Kanallage + " · " + punkte,
            horchfensterbeleg.NaechsteAktion);
    }

    /// <summary>
    /// The detail is prefixed with the packet id. Empty points fall back to Sendelage, so Sendelage
    /// then appears twice.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufSendebelegExportQuelle()
    {
        var sendebeleg = ErzeugeFeldtestBetaFolgebelegFeldlaufSendebeleg();
        var punkte = sendebeleg.Punkte.Count == 0
            ? sendebeleg.Sendelage
            : string.Join(" · ", sendebeleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund}, Pflicht {punkt.Pflicht}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.24-Folgebeleg-Feldlauf-Sendebeleg",
            sendebeleg.Status,
            sendebeleg.Kurzfassung,
            $"Paket {sendebeleg.PaketId} · {sendebeleg.Sendelage} · {punkte}",
            sendebeleg.NaechsteAktion);
    }

    /// <summary>
    /// Same shape as the send record: a packet id prefix, with the post-run situation repeated when
    /// there are no points.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufNachlaufbelegExportQuelle()
    {
        var nachlaufbeleg = ErzeugeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg();
        var punkte = nachlaufbeleg.Punkte.Count == 0
            ? nachlaufbeleg.Nachlauflage
            : string.Join(" · ", nachlaufbeleg.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund}, Pflicht {punkt.Pflicht}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.25-Folgebeleg-Feldlauf-Nachlaufbeleg",
            nachlaufbeleg.Status,
            nachlaufbeleg.Kurzfassung,
            $"Paket {nachlaufbeleg.PaketId} · {nachlaufbeleg.Nachlauflage} · {punkte}",
            nachlaufbeleg.NaechsteAktion);
    }

    /// <summary>
    /// Empty points fall back to Abschlusslage, so it appears twice in the detail in that case.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufAbschlussentscheidungExportQuelle()
    {
        var abschlussentscheidung = ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung();
        var punkte = abschlussentscheidung.Punkte.Count == 0
            ? abschlussentscheidung.Abschlusslage
            : string.Join(" · ", abschlussentscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Befund {punkt.Befund}, Pflicht {punkt.Pflicht}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.26-Folgebeleg-Feldlauf-Abschlussentscheidung",
            abschlussentscheidung.Status,
            abschlussentscheidung.Kurzfassung,
            abschlussentscheidung.Abschlusslage + " · " + punkte,
            abschlussentscheidung.NaechsteAktion);
    }

    /// <summary>
    /// Unlike the methods above there is no fallback text, so an empty point list yields an empty
    /// detail string. Each point carries category, target, required field, finding and marker.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufAbschlussNacharbeitExportQuelle()
    {
        var nacharbeit = ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit();
        var punkte = string.Join(" · ", nacharbeit.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Kategorie} {punkt.Status}: Ziel {punkt.Ziel}, Pflichtfeld {punkt.Pflichtfeld}, Befund {punkt.Befund}, Marker {punkt.Marker}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.27-Folgebeleg-Feldlauf-Abschlussnacharbeit",
            nacharbeit.Status,
            nacharbeit.Kurzfassung,
            punkte,
            nacharbeit.NaechsteAktion);
    }

    /// <summary>
    /// The detail starts with protocol id and closing remark. Empty points leave a trailing " · ".
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufAbschlussprotokollExportQuelle()
    {
        var abschlussprotokoll = ErzeugeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll();
        var punkte = string.Join(" · ", abschlussprotokoll.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}, nächste Aktion {punkt.NaechsteAktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.28-Folgebeleg-Feldlauf-Abschlussprotokoll",
            abschlussprotokoll.Status,
            abschlussprotokoll.Kurzfassung,
            $"{abschlussprotokoll.ProtokollId} · {abschlussprotokoll.Schlussvermerk} · {punkte}",
            abschlussprotokoll.NaechsteAktion);
    }

    /// <summary>
    /// Lists the practice protocol's steps. The next action passed on is AktuellerHandgriff, the
    /// current handling step, not a NaechsteAktion field.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufPraxisprotokollExportQuelle()
    {
        var praxisprotokoll = ErzeugeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll();
        var punkte = string.Join(" · ", praxisprotokoll.SchritteListe.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase} {schritt.Status}: Ziel {schritt.Bedienziel}, Handgriff {schritt.Handgriff}, Nachweis {schritt.Pflichtnachweis}, Fehlerreaktion {schritt.Fehlerreaktion}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.29-Folgebeleg-Feldlauf-Praxisprotokoll",
            praxisprotokoll.Status,
            praxisprotokoll.Kurzfassung,
            $"{praxisprotokoll.ZielMehrstationsfall} · Paket {praxisprotokoll.PaketId} · {praxisprotokoll.Bedienfolge} · {punkte}",
            praxisprotokoll.AktuellerHandgriff);
    }

    /// <summary>
    /// Flattens the live operator form: its header values (target station, packet, listening
    /// window, send release, ACK/NACK, route) come first, then every field.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveBedienmaskeExportQuelle()
    {
        var bedienmaske = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske();
        var felder = string.Join(" · ", bedienmaske.Felder.Select(feld => $"{feld.Nummer:00} {feld.Feld} {feld.Status}: Wert {feld.Wert}, Bedienhinweis {feld.Bedienhinweis}, Nachweis {feld.Nachweis}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.30-Folgebeleg-Feldlauf-Live-Bedienmaske",
            bedienmaske.Status,
            bedienmaske.Kurzfassung,
            $"{bedienmaske.ZielMehrstationsfall} · Ziel {bedienmaske.Zielstation} · Paket {bedienmaske.PaketId} · Horchfenster {bedienmaske.Horchfenster} · Sendefreigabe {bedienmaske.Sendefreigabe} · ACK/NACK {bedienmaske.AckNack} · Route {bedienmaske.Route} · {felder}",
            bedienmaske.NaechsteAktion);
    }

    /// <summary>
    /// Flattens the live capture sheet. Each field lists target value, input instruction, required
    /// evidence and text block, after the sheet's first input and target text block.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFolgebelegFeldlaufLiveErfassungsbogenExportQuelle()
    {
        var erfassungsbogen = ErzeugeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen();
        var felder = string.Join(" · ", erfassungsbogen.Felder.Select(feld => $"{feld.Nummer:00} {feld.Feld} {feld.Status}: Soll {feld.Sollwert}, Eingabe {feld.Erfassungsanweisung}, Nachweis {feld.Pflichtnachweis}, Text {feld.Textbaustein}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.31-Folgebeleg-Feldlauf-Live-Erfassungsbogen",
            erfassungsbogen.Status,
            erfassungsbogen.Kurzfassung,
            $"{erfassungsbogen.ZielMehrstationsfall} · Paket {erfassungsbogen.PaketId} · erste Eingabe {erfassungsbogen.ErsteEingabe} · Textbaustein {erfassungsbogen.ZielTextbaustein} · {felder}",
            erfassungsbogen.NaechsteAktion);
    }
}
