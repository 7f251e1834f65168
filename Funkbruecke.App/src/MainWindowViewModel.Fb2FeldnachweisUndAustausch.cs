/*
 * Manages FB2 field proofs and a file-based FB2 exchange between two app windows. A technically
 * matching packet and OK create a pending proposal in _fb2DirektFeldnachweisVorschlag. The save
 * command confirms that proposal, stores it, clears it and refreshes the history and productive
 * proofs. The history, summary and neighbour texts reload every record from
 * _fb2FeldnachweisSpeicher on each call. The two-window commands write two mirrored station
 * profiles into an exchange folder, export a decoded frame there as a text file, and import a
 * matching file. The last exported path and the set of read paths are kept between these calls.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Saves only a proposal that SchlageFb2FeldnachweisVor has left pending. Without one it
        /// sets the status fields, logs an "Offen" field-test entry and writes nothing.
        /// </summary>
        [RelayCommand]
        private void SpeichereFb2Feldnachweis()
        {
            if (_fb2DirektFeldnachweisVorschlag == null)
            {
                EinfachFb2FeldnachweisStatus = "FB2-Feldnachweis: kein speicherbarer Vorschlag.";
                EinfachFb2FeldnachweisDetail = "Erst ein FB2-Paket senden und ein passendes OK der Gegenstation empfangen.";
                EinfachFb2FeldnachweisNaechsteAktion = "QSO über Warteschlange und Sendeautomatik durchführen.";
                FuegeFb2DirektFeldtestEintrag("Feldnachweis", "Offen", EinfachFb2FeldnachweisDetail);
                return;
            }

            var bestaetigterNachweis = _fb2DirektFeldnachweisVorschlag with
            {
                ErfasstAm = DateTimeOffset.UtcNow,
                EchteFunkstrecke = true,
                TestleitungBestaetigt = true,
                Quelle = "FB2-Direkt-QSO, manuell bestätigt",
                Bemerkung = "Paket und OK passten technisch zusammen; Nutzer hat echten beaufsichtigten Funkversuch bestätigt."
            };
            // The rating is computed on the confirmed copy, because its Status and Detail fill the
            // status texts below.
            var bewertung = Fb2FeldnachweisPruefung.Bewerte(bestaetigterNachweis);
            // The record must be saved before the history refresh, or the new proof would be
            // missing from the list.
            _fb2FeldnachweisSpeicher.SpeichereNeu(bestaetigterNachweis);
            AktualisiereFb2FeldnachweisHistorie();

            EinfachFb2FeldnachweisStatus = bewertung.Status;
            EinfachFb2FeldnachweisDetail = $"{bewertung.Detail} Bidirektionaler Nachbar-Feldnachweis für {bestaetigterNachweis.EigeneStation} und {bestaetigterNachweis.Gegenstation}. Gespeichert: {Path.GetFileName(_fb2FeldnachweisSpeicher.DateiPfad)}.";
            EinfachFb2FeldnachweisNaechsteAktion = "Mesh-Freigabe für diese Nachbarverbindung erneut prüfen.";
            EinfachFb2FeldnachweisDatei = _fb2FeldnachweisSpeicher.DateiPfad;
            EinfachFb2ZweiStationenLiveStatus = "Zwei-Stationen-Livepraxis: Feldnachweis " + bestaetigterNachweis.NachweisId + " gespeichert.";
            EinfachFb2ZweiStationenLiveDetail = $"{bestaetigterNachweis.EigeneStation} an {bestaetigterNachweis.Gegenstation}, Sequenz {bestaetigterNachweis.Sequenznummer}, {bestaetigterNachweis.Modus}. Der Nachweis belegt die direkte Nachbarverbindung bidirektional.";
            EinfachFb2ZweiStationenLiveNaechsteAktion = "Gegenstation und Testleitung gleichen den Nachweis ab; danach Mesh-Freigabe und Rückweg-ACK prüfen.";
            MeshStatus = $"FB2-Feldnachweis gespeichert: direkte Nachbarverbindung {bestaetigterNachweis.EigeneStation} ↔ {bestaetigterNachweis.Gegenstation} kann in der Mesh-Freigabekette belegt werden.";
            FuegeDiagnoseHinzu("FB2-Feldnachweis", "OK", EinfachFb2FeldnachweisDetail);
            FuegeFb2DirektFeldtestEintrag("Feldnachweis", "gespeichert", EinfachFb2FeldnachweisDetail);
            // Clearing the proposal makes a second click take the null branch above, so the same
            // proposal cannot be stored twice.
            _fb2DirektFeldnachweisVorschlag = null;
            // Reloads the productive proofs from the store, so the proof just saved is counted in
            // the mode and station lists.
            LadeFb2ProduktivNachweiseAusSpeicher("Feldnachweis gespeichert");
            AktualisiereEinfachFb2ModuswahlStatus();
            AktualisiereEinfachModusPlanVorschau();
            AktualisiereFb2Lauffaehigkeit();
        }

        /// <summary>
        /// Called with the packet frame, the OK reply and the control frame. It builds a proposal
        /// that is not yet marked as a real radio link or confirmed by the test lead. If the check
        /// fails, any earlier proposal is dropped, so an older one cannot be saved after a
        /// mismatch.
        /// </summary>
        private void SchlageFb2FeldnachweisVor(
            Fb2Rahmen paketRahmen,
            Fb2MvpRueckmeldungInhalt rueckmeldung,
            Fb2Rahmen steuerRahmen)
        {
            var vorschlag = Fb2FeldnachweisVorschlagPruefung.ErzeugeAusOk(
                paketRahmen,
                rueckmeldung,
                steuerRahmen,
                FrequenzAnzeige,
                BetriebsartAnzeige,
                DateTimeOffset.UtcNow,
                testleitungBestaetigt: false,
                echteFunkstrecke: false,
                quelle: "FB2-Direkt-QSO",
                bemerkung: "Technisch passendes Paket und OK; echte Funkstrecke noch nicht bestätigt.");
            // The null check guards the dereferences below, because a result could claim a match
            // without carrying a record.
            if (!vorschlag.IstTechnischPassend || vorschlag.Nachweis == null)
            {
                _fb2DirektFeldnachweisVorschlag = null;
                EinfachFb2FeldnachweisStatus = vorschlag.Status;
                EinfachFb2FeldnachweisDetail = vorschlag.Detail;
                EinfachFb2FeldnachweisNaechsteAktion = vorschlag.NaechsteAktion;
                FuegeDiagnoseHinzu("FB2-Feldnachweis", "Sperre", vorschlag.Detail);
                return;
            }

            // A new proposal replaces any earlier unsaved one, so only the most recent matching
            // QSO can be saved.
            _fb2DirektFeldnachweisVorschlag = vorschlag.Nachweis;
            EinfachFb2FeldnachweisStatus = $"FB2-Feldnachweis vorgeschlagen: Sequenz {vorschlag.Nachweis.Sequenznummer}.";
            EinfachFb2FeldnachweisDetail = $"{vorschlag.Nachweis.EigeneStation} an {vorschlag.Nachweis.Gegenstation}, {vorschlag.Nachweis.Frequenz}, {vorschlag.Nachweis.Modus}. Nach Speicherung belegt er die direkte Nachbarverbindung bidirektional; noch offen sind echte Funkstrecke und Testleitung.";
            EinfachFb2FeldnachweisNaechsteAktion = "Wenn dies ein echter beaufsichtigter Funkversuch war: Feldnachweis speichern.";
            EinfachFb2FeldnachweisDatei = _fb2FeldnachweisSpeicher.DateiPfad;
            EinfachFb2ZweiStationenLiveStatus = $"Zwei-Stationen-Livepraxis: QSO Sequenz {vorschlag.Nachweis.Sequenznummer} nachweisfähig.";
            EinfachFb2ZweiStationenLiveDetail = "Paket und OK passen technisch zusammen; der bidirektionale Nachbar-Feldnachweis wartet auf bewusste Speicherung.";
            EinfachFb2ZweiStationenLiveNaechsteAktion = "Nur nach echtem Funkversuch und Testleitungsbestätigung speichern.";
            FuegeFb2DirektFeldtestEintrag("Feldnachweis", "Vorschlag", EinfachFb2FeldnachweisDetail);
        }

        /// <summary>
        /// Rebuilds the visible list with at most the first eight records, in the order LadeAlle
        /// returns them. The summary status is set only when no proposal is pending, so the
        /// proposal's message is not overwritten.
        /// </summary>
        private void AktualisiereFb2FeldnachweisHistorie()
        {
            Fb2Feldnachweise.Clear();
            var nachweise = _fb2FeldnachweisSpeicher.LadeAlle();
            foreach (var nachweis in nachweise.Take(8))
            {
                var bewertung = Fb2FeldnachweisPruefung.Bewerte(nachweis);
                // The time is converted to local time and formatted with the invariant culture.
                // The detail column is passed through KuerzeText with a limit of 160.
                Fb2Feldnachweise.Add(new Fb2FeldnachweisZeile(
                    nachweis.ErfasstAm.ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
                    nachweis.EigeneStation + " an " + nachweis.Gegenstation,
                    nachweis.Modus,
                    bewertung.IstMeshTauglich ? "mesh-tauglich" : "offen",
                    KuerzeText($"{nachweis.Modus}, {nachweis.Frequenz}, Sequenz {nachweis.Sequenznummer}. {bewertung.Detail}", 160)));
            }

            EinfachFb2FeldnachweisDatei = _fb2FeldnachweisSpeicher.DateiPfad;
            if (_fb2DirektFeldnachweisVorschlag == null)
            {
                EinfachFb2FeldnachweisStatus = nachweise.Count == 0
                    ? "FB2-Feldnachweis: noch kein Nachweis gespeichert."
                    : $"FB2-Feldnachweis: {nachweise.Count} Nachweis(e) gespeichert.";
                // Index 0 exists in this branch: a non-empty result makes the loop add at least
                // one row, because Take(8) passes the first record.
                EinfachFb2FeldnachweisDetail = nachweise.Count == 0
                    ? "Gespeichert wird erst nach technisch passendem QSO und bewusster Bestätigung des echten Funkversuchs."
                    : $"Neuester Nachweis: {Fb2Feldnachweise[0].Verbindung}, {Fb2Feldnachweise[0].Status}. Produktivnachweise: {_fb2ProduktivNachweise.Count}. Mesh nutzt passende Nachbar-Feldnachweise bidirektional.";
                EinfachFb2FeldnachweisNaechsteAktion = "QSO durchführen oder Mesh-Freigabe für nächsten Hop prüfen.";
            }
        }

        /// <summary>
        /// Both productive lists are built from the same snapshot of the store. quelle only labels
        /// the diagnostic entry. The short list names at most four station proofs, each as
        /// "Gegenstation:Kurzname", for example "DL2XYZ:" followed by the mode's short name.
        /// </summary>
        private void LadeFb2ProduktivNachweiseAusSpeicher(string quelle)
        {
            var nachweise = _fb2FeldnachweisSpeicher.LadeAlle();
            _fb2ProduktivNachweise = Fb2ProduktivnachweisPruefung.ErzeugeAusFeldnachweisen(nachweise);
            _fb2StationsProduktivNachweise = Fb2ProduktivnachweisPruefung.ErzeugeStationsNachweiseAusFeldnachweisen(nachweise);
            var kurzliste = _fb2StationsProduktivNachweise.Count == 0
                ? "keine produktiven Modi"
                : string.Join(", ", _fb2StationsProduktivNachweise.Take(4).Select(nachweis =>
                    nachweis.Gegenstation + ":" + Fb2ModusKatalog.Hole(nachweis.Modus).Kurzname));
            FuegeDiagnoseHinzu("FB2-Produktivnachweise", "Info", $"{quelle}: {_fb2ProduktivNachweise.Count} Modus- und {_fb2StationsProduktivNachweise.Count} Stationsnachweis(e) geladen; {kurzliste}.");
        }

        /// <summary>
        /// Without a neighbour it returns a count summary, for example "2/5 mesh-tauglich" when two
        /// of five records rate as mesh-capable.
        /// </summary>
        private string ErzeugeFb2NachbarFeldnachweisKurztext(string nachbar = null)
        {
            var nachweise = _fb2FeldnachweisSpeicher.LadeAlle();
            var tauglich = nachweise.Where(nachweis => Fb2FeldnachweisPruefung.Bewerte(nachweis).IstMeshTauglich).ToArray();
            if (string.IsNullOrWhiteSpace(nachbar))
            {
                return tauglich.Length == 0
                    ? "Nachbar-Feldnachweise: noch kein mesh-tauglicher echter FB2-QSO-Nachweis gespeichert."
                    : $"Nachbar-Feldnachweise: {tauglich.Length}/{nachweise.Count} mesh-tauglich; direkte Nachbarverbindungen gelten bidirektional.";
            }

            // Both callsigns are normalized and then compared case-insensitively, so spelling and
            // case differences between the settings and the stored records do not prevent a match.
            var eigene = NormalisiereRufzeichen(EigenesRufzeichen, StandardEigenesRufzeichen);
            var gegen = NormalisiereRufzeichen(nachbar, nachbar);
            // Takes the first mesh-capable record that links the two stations in either direction.
            // For example, with own call DL1ABC and neighbour DL2XYZ, a record with EigeneStation
            // DL2XYZ and Gegenstation DL1ABC matches through the second clause.
            var belegt = tauglich.FirstOrDefault(nachweis =>
            {
                var nachweisEigene = NormalisiereRufzeichen(nachweis.EigeneStation, "UNBEKANNT");
                var nachweisGegen = NormalisiereRufzeichen(nachweis.Gegenstation, "UNBEKANNT");
                return (nachweisEigene.Equals(eigene, StringComparison.OrdinalIgnoreCase) && nachweisGegen.Equals(gegen, StringComparison.OrdinalIgnoreCase)) ||
                    (nachweisEigene.Equals(gegen, StringComparison.OrdinalIgnoreCase) && nachweisGegen.Equals(eigene, StringComparison.OrdinalIgnoreCase));
            });
            return belegt != null
                ? $"Nachbar-Feldnachweis: {eigene} ↔ {gegen} belegt durch {belegt.NachweisId}, {belegt.Modus}, Sequenz {belegt.Sequenznummer}; bidirektional nutzbar."
                : $"Nachbar-Feldnachweis: für {eigene} ↔ {gegen} noch kein mesh-tauglicher bidirektionaler Nachweis gespeichert.";
        }

        /// <summary>
        /// Prepares a two-window QSO simulation in which real PTT stays disabled. Every step runs
        /// inside the try block. A failure in creating the folder, serializing or writing files
        /// therefore reaches the catch, and the session state set after the writes stays unchanged.
        /// </summary>
        [RelayCommand]
        private void BereiteFb2ZweiInstanzenTestbetriebVor()
        {
            try
            {
                var ordner = ErmittleFb2ZweiInstanzenOrdner();
                Directory.CreateDirectory(ordner);
                var gegenstation = ErmittleZweiInstanzenGegenstation();
                // One base profile is taken from the current UI, with real PTT forced off and live
                // two-FSK reception on. Both station profiles inherit these two settings.
                var basis = ErzeugeProfilAusOberflaeche() with
                {
                    SendemotorEchtePttFreigegeben = false,
                    LiveZweiFskRxAktiv = true
                };
                // Station A keeps the own callsign and uses the other station as its lead station.
                var stationA = basis with
                {
                    ProfilName = "Station A " + EigenesRufzeichen,
                    EigenesRufzeichen = EigenesRufzeichen,
                    LeitstationRufzeichen = gegenstation
                };
                // Station B mirrors A: its own callsign is the other station, and its lead station
                // is the own callsign.
                var stationB = basis with
                {
                    ProfilName = "Station B " + gegenstation,
                    EigenesRufzeichen = gegenstation,
                    LeitstationRufzeichen = EigenesRufzeichen
                };
                // File names include the callsign after BereinigeRufzeichenFuerDateiname has
                // processed it, giving for example "station-a-<callsign>.json". A later run with
                // the same callsigns overwrites both files.
                var profilA = Path.Combine(ordner, "station-a-" + BereinigeRufzeichenFuerDateiname(EigenesRufzeichen) + ".json");
                var profilB = Path.Combine(ordner, "station-b-" + BereinigeRufzeichenFuerDateiname(gegenstation) + ".json");
                File.WriteAllText(profilA, JsonSerializer.Serialize(stationA, ProfilJsonOptionen), Encoding.UTF8);
                File.WriteAllText(profilB, JsonSerializer.Serialize(stationB, ProfilJsonOptionen), Encoding.UTF8);

                var readme = ErzeugeZweiInstanzenAnleitung(gegenstation, profilA, profilB, ordner);
                File.WriteAllText(Path.Combine(ordner, "README-zwei-instanzen.txt"), readme, Encoding.UTF8);

                // The UI flags are set only after every file has been written, so a failed
                // preparation leaves them as they were.
                SendemotorEchtePttFreigegeben = false;
                KanalFreiPruefungAktiv = true;
                Fb1HorchfensterAktiv = true;
                LiveZweiFskRxAktiv = true;
                EinfachStationsrolle = "Station A";
                // Clears the record of read files and the last export and import paths, so the new
                // session starts without earlier exchange history.
                _fb2DirektGeleseneAustauschdateien.Clear();
                _letzteFb2DirektAustauschExportDatei = string.Empty;
                _letzteFb2DirektAustauschImportDatei = string.Empty;
                EinfachFb2ZweiInstanzenOrdner = ordner;
                EinfachFb2ZweiInstanzenStatus = $"QSO-Simulation bereit: {EigenesRufzeichen} und {gegenstation}.";
                EinfachFb2ZweiInstanzenDetail = $"Profile geschrieben: {Path.GetFileName(profilA)} und {Path.GetFileName(profilB)}. Beide Fenster nutzen den Austauschordner: {ordner}. PTT bleibt gesperrt.";
                EinfachFb2ZweiInstanzenSchrittStatus = "Schritt 1/6: Profile, Austauschordner und RX-Sperren sind vorbereitet.";
                EinfachFb2ZweiInstanzenNaechsteAktion = "Station B im zweiten Fenster mit dem Station-B-Profil starten; danach Station A eine kurze Nachricht vorbereiten lassen.";
                EinfachFb2ZweiInstanzenKurzablauf = "Kurzablauf: " + Fb2ZweiFensterAblauf.Kurztext(EigenesRufzeichen, gegenstation);
                EinfachFb2ZweiInstanzenBedienhilfe = "Austauschordner: " + ordner + ". Nur `Als Sender ablegen` und `Als Empfänger lesen` benutzen; echte PTT bleibt aus.";
                // Resets the two-window acceptance to step 0 and records the A/B callsign pairing
                // as its note.
                SetzeFb2ZweiFensterAbnahme(0, $"A={EigenesRufzeichen}, B={gegenstation}.", Fb2ZweiFensterAntwort.Offen);
                EinfachFb2AustauschSchutzStatus = "Austauschschutz: Sitzung neu gestartet, eigene und bereits gelesene Dateien werden übersprungen.";
                ProfilStatus = $"QSO-Simulationsprofile bereit: {Path.GetFileName(profilA)} / {Path.GetFileName(profilB)}.";
                AktualisiereKanalFreiStatus();
                AktualisiereEinfachQsoLage();
                FuegeDiagnoseHinzu("FB2-Zwei-Instanzen", "OK", EinfachFb2ZweiInstanzenDetail);
                FuegeFb2DirektFeldtestEintrag("Zwei Instanzen", "Vorbereitet", EinfachFb2ZweiInstanzenDetail);
            }
            catch (Exception hoererfassungFehler)
            {
                EinfachFb2ZweiInstanzenStatus = "QSO-Simulation: Vorbereitung fehlgeschlagen.";
                EinfachFb2ZweiInstanzenDetail = hoererfassungFehler.Message;
                EinfachFb2ZweiInstanzenBedienhilfe = "Vorbereitung prüfen; ohne Profile und Austauschordner keine QSO-Simulation starten.";
                SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, hoererfassungFehler.Message);
                SetzeFb2Fehlerhilfe("Zwei-Instanzen-Vorbereitung", hoererfassungFehler.Message);
                FuegeDiagnoseHinzu("FB2-Zwei-Instanzen", "Fehler", hoererfassungFehler.Message);
            }
        }

        /// <summary>
        /// Exports the current FB2 message as a file in the exchange folder. Decoding the text
        /// first rejects invalid content and supplies the header fields used in the file name.
        /// Empty text and decode failures return early and write no file.
        /// </summary>
        [RelayCommand]
        private void ExportiereFb2DirektAustauschrahmen()
        {
            try
            {
                var fb2Text = FindeFb2DirektAustauschrahmenText();
                if (string.IsNullOrWhiteSpace(fb2Text))
                {
                    EinfachFb2AustauschStatus = "Austausch gesperrt: keine FB2-Nachricht vorhanden.";
                    EinfachFb2AustauschDatei = "Zuerst eine Nachricht vorbereiten oder eine FB2-Datei importieren.";
                    SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, EinfachFb2AustauschDatei);
                    SetzeFb2Fehlerhilfe("Austausch exportieren", EinfachFb2AustauschDatei);
                    return;
                }

                // Both the result flag and a non-null frame are required, because the header is
                // dereferenced when the file name is built.
                if (!Fb2RahmenCodec.VersucheDekodieren(fb2Text, out var rahmen, out var rahmenFehler) || rahmen == null)
                {
                    EinfachFb2AustauschStatus = "Austausch gesperrt: FB2-Inhalt ist ungültig.";
                    EinfachFb2AustauschDatei = rahmenFehler;
                    SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, rahmenFehler);
                    SetzeFb2Fehlerhilfe("Austausch exportieren", rahmenFehler);
                    return;
                }

                var ordner = ErmittleFb2ZweiInstanzenOrdner();
                Directory.CreateDirectory(ordner);
                // Example: sender DL1ABC, receiver DL2XYZ, sequence 7 gives
                // "fb2-<yyyyMMdd-HHmmss>-DL1ABC-nach-DL2XYZ-s7.fb2.txt", if the cleanup leaves the
                // callsigns unchanged. The timestamp is local time to the second, so two exports
                // of the same frame within one second share a name and the second overwrites the
                // first.
                var ziel = BereinigeRufzeichenFuerDateiname(rahmen.Kopf.Absender) + "-nach-" + BereinigeRufzeichenFuerDateiname(rahmen.Kopf.Empfaenger);
                var dateiname = $"fb2-{DateTime.Now:yyyyMMdd-HHmmss}-{ziel}-s{rahmen.Kopf.Sequenznummer}.fb2.txt";
                var pfad = Path.Combine(ordner, dateiname);
                File.WriteAllText(pfad, Fb2Austauschdatei.ErzeugeText(rahmen, SoftwareVersion, DateTimeOffset.UtcNow), Encoding.UTF8);
                _letzteFb2DirektAustauschExportDatei = NormalisiereDateipfad(pfad);
                EinfachFb2AustauschStatus = "Austausch: Datei für " + rahmen.Kopf.Empfaenger + " geschrieben.";
                EinfachFb2AustauschDatei = pfad;
                SetzeFb2ZweiInstanzenSchrittNachExport(rahmen);
                EinfachFb2AustauschSchutzStatus = "Austauschschutz: eigener Export " + Path.GetFileName(pfad) + " wird beim nächsten Lesen ignoriert.";
                EinfachFb2ZweiInstanzenOrdner = ordner;
                FuegeDiagnoseHinzu("FB2-Austausch", "Export", $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}: {pfad}");
                FuegeFb2DirektFeldtestEintrag("Austausch", "Export", $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, {Path.GetFileName(pfad)}");
            }
            catch (Exception hoererfassungFehler)
            {
                EinfachFb2AustauschStatus = "Austausch: Schreiben fehlgeschlagen.";
                EinfachFb2AustauschDatei = hoererfassungFehler.Message;
                SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, hoererfassungFehler.Message);
                SetzeFb2Fehlerhilfe("Austausch exportieren", hoererfassungFehler.Message);
                FuegeDiagnoseHinzu("FB2-Austausch", "Fehler", hoererfassungFehler.Message);
            }
        }

        /// <summary>
        /// Imports a matching file from the exchange folder. The search runs only when the folder
        /// exists. A found frame goes through the normal frame processing, and only then is the
        /// path marked as read.
        /// </summary>
        [RelayCommand]
        private void ImportiereNeuesteFb2DirektAustauschdatei()
        {
            try
            {
                var ordner = ErmittleFb2ZweiInstanzenOrdner();
                if (!Directory.Exists(ordner))
                {
                    EinfachFb2AustauschStatus = "Austausch gesperrt: Ordner fehlt.";
                    EinfachFb2AustauschDatei = ordner;
                    SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, "Austauschordner fehlt.");
                    SetzeFb2Fehlerhilfe("Austausch importieren", "QSO-Simulation zuerst vorbereiten, dann erneut lesen.");
                    return;
                }

                // fund carries the search's message. When nothing suitable is found, it is shown
                // as the status, the file text, the protection status and the error help.
                if (!VersucheFindeNeuestePassendeFb2Austauschdatei(ordner, out var pfad, out var fb2Text, out var rahmen, out var fund) || pfad == null || rahmen == null)
                {
                    EinfachFb2AustauschStatus = "Austausch: keine neue passende FB2-Datei gefunden.";
                    EinfachFb2AustauschDatei = fund;
                    EinfachFb2AustauschSchutzStatus = fund;
                    SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, fund);
                    SetzeFb2Fehlerhilfe("Austausch importieren", fund);
                    return;
                }

                // Processing happens before the path is added to the read set. If processing
                // throws, the catch runs, the file is not marked, and a later read can pick it up
                // again.
                VerarbeiteFb2Rahmen(rahmen, fb2Text, "Austauschdatei " + Path.GetFileName(pfad));
                var normalisierterPfad = NormalisiereDateipfad(pfad);
                _fb2DirektGeleseneAustauschdateien.Add(normalisierterPfad);
                _letzteFb2DirektAustauschImportDatei = normalisierterPfad;
                EinfachFb2AustauschStatus = "Austausch: Datei von " + rahmen.Kopf.Absender + " gelesen.";
                EinfachFb2AustauschDatei = pfad;
                SetzeFb2ZweiInstanzenSchrittNachImport(rahmen);
                EinfachFb2AustauschSchutzStatus = "Austauschschutz: " + Path.GetFileName(pfad) + " übernommen; erneutes Lesen derselben Datei wird verhindert.";
                EinfachFb2ZweiInstanzenOrdner = ordner;
                FuegeDiagnoseHinzu("FB2-Austausch", "Import", $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}: {pfad}");
                FuegeFb2DirektFeldtestEintrag("Austausch", "Import", $"{rahmen.Kopf.Absender} → {rahmen.Kopf.Empfaenger}, {Path.GetFileName(pfad)}");
            }
            catch (Exception hoererfassungFehler)
            {
                EinfachFb2AustauschStatus = "Austausch: Lesen fehlgeschlagen.";
                EinfachFb2AustauschDatei = hoererfassungFehler.Message;
                SetzeFb2ZweiFensterAbnahme(0, null, Fb2ZweiFensterAntwort.Offen, hoererfassungFehler.Message);
                SetzeFb2Fehlerhilfe("Austausch importieren", hoererfassungFehler.Message);
                FuegeDiagnoseHinzu("FB2-Austausch", "Fehler", hoererfassungFehler.Message);
            }
        }
    }
}
