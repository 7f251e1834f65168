/*
 * Copies result records from the Funkbruecke core into the main window view model's bound
 * properties, with one method per record type. Methods whose record carries points, steps or
 * fields first clear the matching collection. They then refill it with one row object per entry in
 * source order and compose a German status line from the record's status, summary, counts and
 * yes/no flags. The Startlauf methods further down mostly write only a status line and one
 * prepared text line. Nachversuch handling is chained: applying an order builds and applies a
 * check-off list, which in turn builds and applies a final recheck, so one call refreshes all
 * three views.
 */
using CommunityToolkit.Mvvm.Input;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    /// <summary>
    /// Rebuilds the Nachlaufbeleg rows from beleg.Punkte and then its status text. The counts
    /// shown, Pruefpunkte and BlockierendePunkte, are read from the record as given and not
    /// recounted from the rows, so they can differ from the number of rows added.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufNachlaufbeleg(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufNachlaufbeleg beleg)
    {
        // Clearing first makes each call a full replace: applying the same record twice leaves one
        // set of rows, not two. An empty Punkte leaves the table empty, while the status line is
        // still written.
        FeldtestBetaFolgebelegFeldlaufNachlaufbeleg.Clear();
        foreach (var punkt in beleg.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufNachlaufbeleg.Add(new FeldtestBetaFolgebelegFeldlaufNachlaufbelegPunktZeile(punkt));
        }

        // Each bool becomes a word, for example NachlaufBelegbar true gives "Nachlauf belegbar"
        // and false gives "Nachlauf offen". Kurzfassung, Nachlauflage and NaechsteAktion are
        // inserted directly after a colon or space with no punctuation added, and a null value
        // renders as an empty string.
        FeldtestBetaFolgebelegFeldlaufNachlaufbelegStatus = $"{beleg.Status}: {beleg.Kurzfassung} Prüfpunkte {beleg.Pruefpunkte}, blockierend {beleg.BlockierendePunkte}. Paket {beleg.PaketId}, Nachlauf {(beleg.NachlaufBelegbar ? "belegbar" : "offen")}, Versuch {(beleg.VersuchGesichert ? "gesichert" : "noch offen")}. Nachlauflage: {beleg.Nachlauflage} Nächste Aktion: {beleg.NaechsteAktion}";
    }

    /// <summary>
    /// Same clear-then-refill pattern as the Nachlaufbeleg, for the decision whether the field run
    /// is closed, with three flags reported in the status line instead of two.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussentscheidung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufAbschlussentscheidung entscheidung)
    {
        FeldtestBetaFolgebelegFeldlaufAbschlussentscheidung.Clear();
        foreach (var punkt in entscheidung.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufAbschlussentscheidung.Add(new FeldtestBetaFolgebelegFeldlaufAbschlussentscheidungPunktZeile(punkt));
        }

        // The false texts are not plain negations: DoppelversandGesperrt false reads "nicht
        // freigegeben", and WiederholungNoetig true reads "prüfen" rather than "nötig".
        FeldtestBetaFolgebelegFeldlaufAbschlussentscheidungStatus = $"{entscheidung.Status}: {entscheidung.Kurzfassung} Prüfpunkte {entscheidung.Pruefpunkte}, blockierend {entscheidung.BlockierendePunkte}. Feldlauf {(entscheidung.FeldlaufAbgeschlossen ? "abgeschlossen" : "offen")}, Wiederholung {(entscheidung.WiederholungNoetig ? "prüfen" : "nicht nötig")}, Doppelversand {(entscheidung.DoppelversandGesperrt ? "gesperrt" : "nicht freigegeben")}. Abschlusslage: {entscheidung.Abschlusslage} Nächste Aktion: {entscheidung.NaechsteAktion}";
    }

    /// <summary>
    /// Unlike the neighbouring methods, this one does not pass the whole point to the row type. It
    /// formats each field itself into the row constructor, so any change to the point's fields must
    /// be mirrored in this argument list, in the order the row expects.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufAbschlussNacharbeit nacharbeit)
    {
        FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit.Clear();
        foreach (var punkt in nacharbeit.Punkte)
        {
            // Nummer is padded to at least two digits: 3 gives "03", 12 stays "12", 123 stays
            // "123". A null MehrstationsFallNummer short-circuits through ?. and falls back to "-"
            // via ??, so the column is never empty; 7 gives "07".
            FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeit.Add(new FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeitspunktZeile(
                punkt.Nummer.ToString("00"),
                punkt.Kategorie,
                punkt.Status,
                punkt.MehrstationsFallNummer?.ToString("00") ?? "-",
                punkt.Ziel,
                punkt.Pflichtfeld,
                punkt.Befund,
                punkt.NaechsteAktion,
                punkt.Marker));
        }

        // Shows OffenePunkte and BlockierendePunkte side by side as the record states them;
        // AbschlussBereit false reads "noch nicht bereit".
        FeldtestBetaFolgebelegFeldlaufAbschlussNacharbeitStatus = $"{nacharbeit.Status}: {nacharbeit.Kurzfassung} Prüfpunkte {nacharbeit.Pruefpunkte}, offen {nacharbeit.OffenePunkte}, blockierend {nacharbeit.BlockierendePunkte}. Abschluss {(nacharbeit.AbschlussBereit ? "bereit" : "noch nicht bereit")}. Nächste Aktion: {nacharbeit.NaechsteAktion}";
    }

    /// <summary>
    /// Refills the closing-protocol rows and writes a status that names the protocol by ProtocolId
    /// and ends with the Schlussvermerk and next action.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufAbschlussprotokoll(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufAbschlussprotokoll protokoll)
    {
        FeldtestBetaFolgebelegFeldlaufAbschlussprotokoll.Clear();
        foreach (var punkt in protokoll.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufAbschlussprotokoll.Add(new FeldtestBetaFolgebelegFeldlaufAbschlussprotokollPunktZeile(punkt));
        }

        // FeldlaufGeschlossen false reads "noch offen". Schlussvermerk is followed directly by
        // "Nächste Aktion" with only a space, so any separating punctuation must come from the
        // record text.
        FeldtestBetaFolgebelegFeldlaufAbschlussprotokollStatus = $"{protokoll.Status}: {protokoll.Kurzfassung} Protokoll {protokoll.ProtokollId}, offen {protokoll.OffenePunkte}, blockierend {protokoll.BlockierendePunkte}. Feldlauf {(protokoll.FeldlaufGeschlossen ? "geschlossen" : "noch offen")}. Schlussvermerk: {protokoll.Schlussvermerk} Nächste Aktion: {protokoll.NaechsteAktion}";
    }

    /// <summary>
    /// Rows come from SchritteListe, while the number shown comes from the separate Schritte
    /// property, so the displayed step count is not derived from the rows.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufPraxisprotokoll(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufPraxisprotokoll protokoll)
    {
        FeldtestBetaFolgebelegFeldlaufPraxisprotokoll.Clear();
        foreach (var schritt in protokoll.SchritteListe)
        {
            FeldtestBetaFolgebelegFeldlaufPraxisprotokoll.Add(new FeldtestBetaFolgebelegFeldlaufPraxisprotokollSchrittZeile(schritt));
        }

        // Praxisbereit is shown as "bedienbar" or "gesperrt"; the line ends with Bedienfolge and
        // AktuellerHandgriff as supplied.
        FeldtestBetaFolgebelegFeldlaufPraxisprotokollStatus = $"{protokoll.Status}: {protokoll.Kurzfassung} Schritte {protokoll.Schritte}, offen {protokoll.OffeneSchritte}, kritisch {protokoll.KritischeSchritte}. Praxis {(protokoll.Praxisbereit ? "bedienbar" : "gesperrt")}. Bedienfolge: {protokoll.Bedienfolge} Aktueller Handgriff: {protokoll.AktuellerHandgriff}";
    }

    /// <summary>
    /// Refills the live control mask rows from maske.Felder. The status reports the
    /// SendetasteFreigegeben flag as "TX freigegeben" or "TX gesperrt" next to LiveBedienungBereit,
    /// plus Zielstation and PaketId.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveBedienmaske(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveBedienmaske maske)
    {
        FeldtestBetaFolgebelegFeldlaufLiveBedienmaske.Clear();
        foreach (var feld in maske.Felder)
        {
            FeldtestBetaFolgebelegFeldlaufLiveBedienmaske.Add(new FeldtestBetaFolgebelegFeldlaufLiveBedienfeldZeile(feld));
        }

        // AnzahlFelder is the record's own count, not Felder counted here; LiveBedienungBereit
        // false reads "noch offen".
        FeldtestBetaFolgebelegFeldlaufLiveBedienmaskeStatus = $"{maske.Status}: {maske.Kurzfassung} Felder {maske.AnzahlFelder}, offen {maske.OffeneFelder}, kritisch {maske.KritischeFelder}. TX {(maske.SendetasteFreigegeben ? "freigegeben" : "gesperrt")}, Live-Bedienung {(maske.LiveBedienungBereit ? "bereit" : "noch offen")}. Ziel {maske.Zielstation}, Paket {maske.PaketId}. Aktueller Handgriff: {maske.AktuellerHandgriff}";
    }

    /// <summary>
    /// Same pattern for the live capture sheet. It reports both ErfassungBereit and Vollstaendig,
    /// which are separate flags and can disagree, and ends with ErsteEingabe.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveErfassungsbogen bogen)
    {
        FeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen.Clear();
        foreach (var feld in bogen.Felder)
        {
            FeldtestBetaFolgebelegFeldlaufLiveErfassungsbogen.Add(new FeldtestBetaFolgebelegFeldlaufLiveErfassungsfeldZeile(feld));
        }

        FeldtestBetaFolgebelegFeldlaufLiveErfassungsbogenStatus = $"{bogen.Status}: {bogen.Kurzfassung} Felder {bogen.AnzahlFelder}, offen {bogen.OffeneFelder}, kritisch {bogen.KritischeFelder}. Erfassung {(bogen.ErfassungBereit ? "bereit" : "gesperrt")}, vollständig {(bogen.Vollstaendig ? "ja" : "nein")}. Erste Eingabe: {bogen.ErsteEingabe}";
    }

    /// <summary>
    /// Refills the return-path rows and reports two flags. ErgebnisSpeicherbar false reads "noch
    /// Entwurf" rather than a plain no, and the target is shown by ZielMehrstationsfall and
    /// PaketId.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveRueckfuehrung rueckfuehrung)
    {
        FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung.Clear();
        foreach (var punkt in rueckfuehrung.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrung.Add(new FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrungspunktZeile(punkt));
        }

        FeldtestBetaFolgebelegFeldlaufLiveRueckfuehrungStatus = $"{rueckfuehrung.Status}: {rueckfuehrung.Kurzfassung} Punkte {rueckfuehrung.AnzahlPunkte}, offen {rueckfuehrung.OffenePunkte}, kritisch {rueckfuehrung.KritischePunkte}. Rückführung {(rueckfuehrung.RueckfuehrungBereit ? "bereit" : "gesperrt")}, Ergebnis {(rueckfuehrung.ErgebnisSpeicherbar ? "speicherbar" : "noch Entwurf")}. Ziel {rueckfuehrung.ZielMehrstationsfall}, Paket {rueckfuehrung.PaketId}. Nächste Aktion: {rueckfuehrung.NaechsteAktion}";
    }

    /// <summary>
    /// Besides rows and status, this method copies KannFelderBefuellen into its own boolean
    /// property so that the flag can be read without parsing the status text.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveUebernahme(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveUebernahme uebernahme)
    {
        FeldtestBetaFolgebelegFeldlaufLiveUebernahme.Clear();
        foreach (var feld in uebernahme.Felder)
        {
            FeldtestBetaFolgebelegFeldlaufLiveUebernahme.Add(new FeldtestBetaFolgebelegFeldlaufLiveUebernahmefeldZeile(feld));
        }

        // Set from the same KannFelderBefuellen value the status line uses a line later, so for
        // one call the property and the words "ausführbar" or "gesperrt" always agree.
        FeldtestBetaFolgebelegFeldlaufLiveUebernahmeKannAusfuehren = uebernahme.KannFelderBefuellen;
        FeldtestBetaFolgebelegFeldlaufLiveUebernahmeStatus = $"{uebernahme.Status}: {uebernahme.Kurzfassung} Felder {uebernahme.AnzahlFelder}, Warnung {uebernahme.Warnfelder}, blockierend {uebernahme.BlockierendeFelder}. Übernahme {(uebernahme.KannFelderBefuellen ? "ausführbar" : "gesperrt")}. Nächste Aktion: {uebernahme.NaechsteAktion}";
    }

    /// <summary>
    /// Refills the save-check rows from pruefung.Pruefpunkte, which is a list here, while the
    /// status count uses AnzahlPunkte.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveSpeicherpruefung pruefung)
    {
        FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung.Clear();
        foreach (var punkt in pruefung.Pruefpunkte)
        {
            FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefung.Add(new FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefpunktZeile(punkt));
        }

        // Only KannDirektSpeichern is mirrored into a property. Speicherbereit appears in the
        // status text but has no property of its own, so the two flags are shown separately as
        // "ja" or "nein".
        FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungKannSpeichern = pruefung.KannDirektSpeichern;
        FeldtestBetaFolgebelegFeldlaufLiveSpeicherpruefungStatus = $"{pruefung.Status}: {pruefung.Kurzfassung} Punkte {pruefung.AnzahlPunkte}, offen {pruefung.OffenePunkte}, blockierend {pruefung.BlockierendePunkte}. Speicherbereit {(pruefung.Speicherbereit ? "ja" : "nein")}, direkt speichern {(pruefung.KannDirektSpeichern ? "ja" : "nein")}. Nächste Aktion: {pruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Refills the closing comparison rows. GespeichertesErgebnisVorhanden and AbschlussBereit are
    /// reported independently, so a stored result does not by itself show as "bereit".
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveAbschlussabgleich abgleich)
    {
        FeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich.Clear();
        foreach (var punkt in abgleich.Pruefpunkte)
        {
            FeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleich.Add(new FeldtestBetaFolgebelegFeldlaufLiveAbschlusspruefpunktZeile(punkt));
        }

        FeldtestBetaFolgebelegFeldlaufLiveAbschlussabgleichStatus = $"{abgleich.Status}: {abgleich.Kurzfassung} Punkte {abgleich.AnzahlPunkte}, offen {abgleich.OffenePunkte}, blockierend {abgleich.BlockierendePunkte}. Gespeichert {(abgleich.GespeichertesErgebnisVorhanden ? "ja" : "nein")}, Abschluss {(abgleich.AbschlussBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {abgleich.NaechsteAktion}";
    }

    /// <summary>
    /// Applies the retry order and then, as its last step, derives a check-off list from this same
    /// order and applies it. That call cascades once more into the final recheck.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchauftrag auftrag)
    {
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag.Clear();
        foreach (var punkt in auftrag.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchauftrag.Add(new FeldtestBetaFolgebelegFeldlaufLiveNachversuchpunktZeile(punkt));
        }

        // NachversuchNoetig and FeldlaufAbschliessbar are separate flags; false for the latter
        // reads "gesperrt", and true reads "möglich".
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchauftragStatus = $"{auftrag.Status}: {auftrag.Kurzfassung} Punkte {auftrag.AnzahlPunkte}, offen {auftrag.OffenePunkte}, blockierend {auftrag.BlockierendePunkte}. Nachversuch {(auftrag.NachversuchNoetig ? "nötig" : "nicht nötig")}, Abschluss {(auftrag.FeldlaufAbschliessbar ? "möglich" : "gesperrt")}. Nächste Aktion: {auftrag.NaechsteAktion}";
        // This must stay after the rows and status of the order are written. It refreshes the
        // check-off list and, through it, the final recheck; without it both downstream views
        // would keep showing data built from an earlier order.
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(auftrag));
    }

    /// <summary>
    /// Reached from the retry order but callable alone; either way it ends by refreshing the final
    /// recheck built from this list.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbhakliste abhakliste)
    {
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste.Clear();
        foreach (var punkt in abhakliste.Punkte)
        {
            // Each row receives the list-wide MehrstationsFallNummer alongside its own point, so
            // every row of one list carries the same case number.
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakliste.Add(new FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhakpunktZeile(punkt, abhakliste.MehrstationsFallNummer));
        }

        // Done and total are printed as a fraction, for example ErledigtePunkte 3 and AnzahlPunkte
        // 5 give "Erledigt 3/5". Both numbers come from the record and are not checked against
        // each other or against the rows.
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbhaklisteStatus = $"{abhakliste.Status}: {abhakliste.Kurzfassung} Erledigt {abhakliste.ErledigtePunkte}/{abhakliste.AnzahlPunkte}, offen {abhakliste.OffenePunkte}, blockierend {abhakliste.BlockierendePunkte}. Abschlussprüfung {(abhakliste.AbschlussNeuPruefen ? "neu nötig" : "aktuell")}. Nächste Aktion: {abhakliste.NaechsteAktion}";
        // Runs after this list's status is written and builds the recheck from the same list,
        // keeping the recheck view in step with the list on every call.
        UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(ErzeugeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(abhakliste));
    }

    /// <summary>
    /// Last link of the chain: it rebuilds the recheck rows and status and triggers nothing
    /// further.
    /// </summary>
    private void UebernehmeFeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung(Funkbruecke.Core.Kern.FunkbrueckeBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung nachpruefung)
    {
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung.Clear();
        foreach (var punkt in nachpruefung.Punkte)
        {
            FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefung.Add(new FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlusspruefpunktZeile(punkt));
        }

        // Unlike the other list methods, this status line has no point or open count, only
        // BlockierendePunkte and two flags; AbschlusslaufNoetig true reads "neu nötig".
        FeldtestBetaFolgebelegFeldlaufLiveNachversuchAbschlussnachpruefungStatus = $"{nachpruefung.Status}: {nachpruefung.Kurzfassung} Abschlusslauf {(nachpruefung.AbschlusslaufNoetig ? "neu nötig" : "nicht nötig")}, freigegeben {(nachpruefung.AbschlusslaufFreigegeben ? "ja" : "nein")}, blockierend {nachpruefung.BlockierendePunkte}. Nächste Aktion: {nachpruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Starts the Startlauf group. It fills the package points into a collection of their own and
    /// reports three flags where false reads "offen".
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufPaket(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufPaket paket)
    {
        FeldtestBetaFeldversuchStartlaufPaketPunkte.Clear();
        foreach (var punkt in paket.Punkte)
        {
            FeldtestBetaFeldversuchStartlaufPaketPunkte.Add(new FeldtestBetaFeldversuchStartlaufPaketPunktZeile(punkt));
        }

        FeldtestBetaFeldversuchStartlaufPaketStatus = $"{paket.Status}: {paket.Kurzfassung} TX/RX {(paket.EchterTxRxHandgriffBereit ? "bereit" : "offen")}, Nachversuch {(paket.NachversuchGekoppelt ? "gekoppelt" : "offen")}, Export {(paket.ExportAbgabebereit ? "bereit" : "offen")}. Nächste Aktion: {paket.NaechsteAktion}";
        // Startansage is copied unchanged into its own property, separate from the composed status
        // line.
        FeldtestBetaFeldversuchStartlaufPaketAnsage = paket.Startansage;
    }

    /// <summary>
    /// Same clear-then-refill pattern for the start checklist, whose status shows only
    /// ChecklisteStartklar as "ja" or "nein".
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufCheckliste(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufCheckliste checkliste)
    {
        FeldtestBetaFeldversuchStartlaufChecklistePunkte.Clear();
        foreach (var punkt in checkliste.Punkte)
        {
            FeldtestBetaFeldversuchStartlaufChecklistePunkte.Add(new FeldtestBetaFeldversuchStartlaufChecklistenpunktZeile(punkt));
        }

        FeldtestBetaFeldversuchStartlaufChecklisteStatus = $"{checkliste.Status}: {checkliste.Kurzfassung} Startklar {(checkliste.ChecklisteStartklar ? "ja" : "nein")}. Nächste Aktion: {checkliste.NaechsteAktion}";
        // Leittext is copied as is, like the Startansage of the package.
        FeldtestBetaFeldversuchStartlaufChecklisteLeittext = checkliste.Leittext;
    }

    /// <summary>
    /// From here on, Startlauf records carry no list. Each method builds a status line from one
    /// readiness flag, with false always reading "gesperrt", and copies one prepared text line
    /// unchanged into a second property.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufProtokoll(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufProtokoll protokoll)
    {
        FeldtestBetaFeldversuchStartlaufProtokollStatus = $"{protokoll.Status}: {protokoll.Kurzfassung} Protokoll {(protokoll.ProtokollBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {protokoll.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufProtokollZeile = protokoll.Protokollzeile;
    }

    private void UebernehmeFeldtestBetaFeldversuchStartlaufNachweisabgleich(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufNachweisabgleich nachweisabgleich)
    {
        // The ready text here is "bereit", shown after the word "Abgabe"; Abgabehinweis is copied
        // as the hint line.
        FeldtestBetaFeldversuchStartlaufNachweisabgleichStatus = $"{nachweisabgleich.Status}: {nachweisabgleich.Kurzfassung} Abgabe {(nachweisabgleich.NachweisAbgabebereit ? "bereit" : "gesperrt")}. Nächste Aktion: {nachweisabgleich.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufNachweisabgleichHinweis = nachweisabgleich.Abgabehinweis;
    }

    /// <summary>
    /// AuftragAbgabebereit true reads "abgabebereit", not "bereit"; Vorlesezeile becomes the
    /// displayed line.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufAbgabeauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufAbgabeauftrag auftrag)
    {
        FeldtestBetaFeldversuchStartlaufAbgabeauftragStatus = $"{auftrag.Status}: {auftrag.Kurzfassung} Auftrag {(auftrag.AuftragAbgabebereit ? "abgabebereit" : "gesperrt")}. Nächste Aktion: {auftrag.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufAbgabeauftragZeile = auftrag.Vorlesezeile;
    }

    /// <summary>
    /// RueckmeldungVorbereitet true reads "vorbereitet"; Rueckmeldezeile is copied unchanged.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufRueckmeldeauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufRueckmeldeauftrag rueckmeldeauftrag)
    {
        FeldtestBetaFeldversuchStartlaufRueckmeldeauftragStatus = $"{rueckmeldeauftrag.Status}: {rueckmeldeauftrag.Kurzfassung} Rückmeldung {(rueckmeldeauftrag.RueckmeldungVorbereitet ? "vorbereitet" : "gesperrt")}. Nächste Aktion: {rueckmeldeauftrag.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufRueckmeldeauftragZeile = rueckmeldeauftrag.Rueckmeldezeile;
    }

    /// <summary>
    /// BogenBereit chooses between "bereit" and "gesperrt", and Formularzeile is copied as the
    /// sheet line.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufErfassungsbogen(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufErfassungsbogen bogen)
    {
        FeldtestBetaFeldversuchStartlaufErfassungsbogenStatus = $"{bogen.Status}: {bogen.Kurzfassung} Bogen {(bogen.BogenBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {bogen.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufErfassungsbogenZeile = bogen.Formularzeile;
    }

    /// <summary>
    /// Uses PruefungBereit and Pruefzeile, the same member names as the Uebernahmepruefung method
    /// below, but on a different record type and into different properties.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufErfassungspruefung(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufErfassungspruefung pruefung)
    {
        FeldtestBetaFeldversuchStartlaufErfassungspruefungStatus = $"{pruefung.Status}: {pruefung.Kurzfassung} Prüfung {(pruefung.PruefungBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {pruefung.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufErfassungspruefungZeile = pruefung.Pruefzeile;
    }

    /// <summary>
    /// UebernahmeBereit chooses the word, and Uebernahmezeile is copied unchanged.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmehilfe(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufUebernahmehilfe hilfe)
    {
        FeldtestBetaFeldversuchStartlaufUebernahmehilfeStatus = $"{hilfe.Status}: {hilfe.Kurzfassung} Übernahme {(hilfe.UebernahmeBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {hilfe.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufUebernahmehilfeZeile = hilfe.Uebernahmezeile;
    }

    private void UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmepruefung(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufUebernahmepruefung pruefung)
    {
        FeldtestBetaFeldversuchStartlaufUebernahmepruefungStatus = $"{pruefung.Status}: {pruefung.Kurzfassung} Prüfung {(pruefung.PruefungBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {pruefung.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufUebernahmepruefungZeile = pruefung.Pruefzeile;
    }

    /// <summary>
    /// AuftragBereit here reads "bereit", unlike the Abgabeauftrag, whose flag reads
    /// "abgabebereit".
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmeauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufUebernahmeauftrag auftrag)
    {
        FeldtestBetaFeldversuchStartlaufUebernahmeauftragStatus = $"{auftrag.Status}: {auftrag.Kurzfassung} Auftrag {(auftrag.AuftragBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {auftrag.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufUebernahmeauftragZeile = auftrag.Auftragszeile;
    }

    /// <summary>
    /// Rueckmeldezeile is copied unchanged into the Uebernahmerueckmeldung line property.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufUebernahmerueckmeldung(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufUebernahmerueckmeldung rueckmeldung)
    {
        FeldtestBetaFeldversuchStartlaufUebernahmerueckmeldungStatus = $"{rueckmeldung.Status}: {rueckmeldung.Kurzfassung} Rückmeldung {(rueckmeldung.RueckmeldungBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {rueckmeldung.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufUebernahmerueckmeldungZeile = rueckmeldung.Rueckmeldezeile;
    }

    /// <summary>
    /// FreigabeBereit true reads "bereit" here, while the Sendefreigabe method reads its flag of
    /// the same name as "vorbereitet".
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgefreigabe(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgefreigabe freigabe)
    {
        FeldtestBetaFeldversuchStartlaufFolgefreigabeStatus = $"{freigabe.Status}: {freigabe.Kurzfassung} Folgefreigabe {(freigabe.FreigabeBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {freigabe.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgefreigabeZeile = freigabe.Freigabezeile;
    }

    /// <summary>
    /// Follow-run start order: AuftragBereit chooses the word, and Startauftragszeile is copied as
    /// the line.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufStartauftrag(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufStartauftrag auftrag)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufStartauftragStatus = $"{auftrag.Status}: {auftrag.Kurzfassung} Startauftrag {(auftrag.AuftragBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {auftrag.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufStartauftragZeile = auftrag.Startauftragszeile;
    }

    /// <summary>
    /// Horchfensterbeleg: BelegBereit chooses the word, and Belegzeile is copied unchanged.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufHorchfensterbeleg beleg)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegStatus = $"{beleg.Status}: {beleg.Kurzfassung} Horchfensterbeleg {(beleg.BelegBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {beleg.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufHorchfensterbelegZeile = beleg.Belegzeile;
    }

    /// <summary>
    /// FreigabeBereit true is shown as "vorbereitet" rather than "bereit"; Freigabezeile is copied
    /// as the line.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabe(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendefreigabe freigabe)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeStatus = $"{freigabe.Status}: {freigabe.Kurzfassung} Sendefreigabe {(freigabe.FreigabeBereit ? "vorbereitet" : "gesperrt")}. Nächste Aktion: {freigabe.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufSendefreigabeZeile = freigabe.Freigabezeile;
    }

    /// <summary>
    /// Same BelegBereit and Belegzeile member names as the Horchfensterbeleg, on the send receipt
    /// record, with results going into the Sendebeleg properties.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufSendebeleg(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufSendebeleg beleg)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufSendebelegStatus = $"{beleg.Status}: {beleg.Kurzfassung} Sendebeleg {(beleg.BelegBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {beleg.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufSendebelegZeile = beleg.Belegzeile;
    }

    /// <summary>
    /// Here the copied line comes from Nachlaufzeile, not Belegzeile, even though the flag is
    /// BelegBereit.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbeleg(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufNachlaufbeleg beleg)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegStatus = $"{beleg.Status}: {beleg.Kurzfassung} Nachlaufbeleg {(beleg.BelegBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {beleg.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufNachlaufbelegZeile = beleg.Nachlaufzeile;
    }

    /// <summary>
    /// The final Startlauf step: AbschlussBereit chooses between "bereit" and "gesperrt", and
    /// Entscheidungszeile is copied as the line.
    /// </summary>
    private void UebernehmeFeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung(Funkbruecke.Core.Kern.FunkbrueckeBetaFeldversuchStartlaufFolgelaufAbschlussentscheidung entscheidung)
    {
        FeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungStatus = $"{entscheidung.Status}: {entscheidung.Kurzfassung} Abschlussentscheidung {(entscheidung.AbschlussBereit ? "bereit" : "gesperrt")}. Nächste Aktion: {entscheidung.NaechsteAktion}";
        FeldtestBetaFeldversuchStartlaufFolgelaufAbschlussentscheidungZeile = entscheidung.Entscheidungszeile;
    }
}
