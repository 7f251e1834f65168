/*
 * Builds the simple-mode view of FB2 mode choice and of replies to received packets. For mode
 * choice, it derives a strategy from the selected text, picks a mode, and fills status and detail
 * strings, along with a send-time plan preview for the current text or queued job. For replies, it
 * looks first at the last received FB2 packet frame and then at the last received legacy packet.
 * It checks whether an OK or Wiederholen reply is allowed and whether one is already queued, then
 * puts a new reply job at the front of the send queue. These methods share the send queue, the
 * last received packet and frame fields, and the neighbour mode table, and they report results
 * only through the bound status properties.
 */
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private Fb2AdaptiveModusKorrektur BewerteAdaptiveDirektModuskorrektur(
        string ziel,
        Fb2UebertragungsModus aktuellerModus,
        int nutzdatenBytes)
    {
        // One timestamp is used for both the link list and the measurements, so they describe the
        // same moment.
        var jetzt = DateTimeOffset.UtcNow;
        var links = ErzeugeMeshLinks(jetzt);
        var messungen = ErzeugeFb2LinkMessungen(links, jetzt, ErmittleFb2Betriebsprofil());
        var linkMessung = messungen.FirstOrDefault(eintrag =>
            eintrag.NachbarRufzeichen.Equals(ziel, StringComparison.OrdinalIgnoreCase));
        // The lookup result is ignored on purpose. When the neighbour is unknown, stand stays null
        // and the fallbacks below apply.
        _fb2NachbarModi.TryGetValue(NormalisiereRufzeichen(ziel, string.Empty), out var stand);

        // Each value is taken from the live measurement first, then from the stored neighbour
        // state, then from a fixed default. With neither source, reliability is 85, loss is 5 and
        // ACK time is 0. SNR and frequency offset have no default and may stay null.
        var zuverlaessigkeit = linkMessung?.ZuverlaessigkeitProzent ?? stand?.ZuverlaessigkeitProzent ?? 85;
        var verlust = linkMessung?.PaketverlustProzent ?? stand?.PaketverlustProzent ?? 5;
        var ackZeit = linkMessung?.AckZeitMs ?? stand?.AckZeitMs ?? 0;
        var snr = linkMessung?.SnrDb ?? stand?.SnrDb;
        var frequenzAbweichung = linkMessung?.FrequenzAbweichungHz ?? stand?.FrequenzAbweichungHz;
        // The inputs are bounded before evaluation. The payload is at least 1 byte, reliability
        // and loss are limited to 0..100, and ACK time to 0..60000 ms. For example, a measured
        // loss of 130 is passed as 100.
        return Fb2AdaptiveModusKorrekturPruefung.Bewerte(new Fb2AdaptiveModusKorrekturLage(
            ErmittleFb2Betriebsprofil(),
            aktuellerModus,
            UnterstuetzteFb2AudioModi,
            Math.Max(1, nutzdatenBytes),
            Math.Clamp(zuverlaessigkeit, 0, 100),
            Math.Clamp(verlust, 0, 100),
            Math.Clamp(ackZeit, 0, 60_000),
            snr,
            frequenzAbweichung));
    }

    private void AktualisiereEinfachFb2ModuswahlStatus(Fb2LaborModusZeile? zeile = null)
    {
        // The lab mode rows are filled first if they are empty, so the row lookup below can find
        // the chosen mode.
        if (Fb2LaborModi.Count == 0)
        {
            AktualisiereFb2LaborModi();
        }

        var auswahl = Fb2MvpModusAuswahl.Waehle(
            ErmittleFb2Betriebsprofil(),
            ErmittleEinfachFb2ModusStrategie(EinfachFb2Moduswahl),
            UnterstuetzteFb2AudioModi);
        EinfachFb2ModuswahlStatus = auswahl.Erfolgreich && zeile is not null
            ? auswahl.Meldung
            : auswahl.Meldung;

        // A row passed by the caller wins over the lookup. Without one, the row whose mode matches
        // the chosen definition is used. When no definition was chosen, the row is null and the
        // practice texts show the lock note.
        var passendeZeile = zeile ?? (auswahl.Definition is null
            ? null
            : Fb2LaborModi.FirstOrDefault(eintrag => eintrag.Modus == auswahl.Definition.Modus));
        EinfachFb2ModusPraxisStatus = ErzeugeEinfachFb2ModusPraxisStatus(passendeZeile);
        EinfachFb2ModusPraxisDetail = ErzeugeEinfachFb2ModusPraxisDetail(passendeZeile);
    }

    /// <summary>
    /// Short practice limit of the chosen simple-view mode: name, raw bitrate and estimated signal
    /// width, or a lock note when no FB2 audio mode fits the profile.
    /// </summary>
    private static string ErzeugeEinfachFb2ModusPraxisStatus(Fb2LaborModusZeile? zeile)
        => zeile is null
            ? "Praxisgrenze: kein FB2-Audiomodus passt zu Profil und Strategie."
            : $"Praxisgrenze: {zeile.Definition.AnzeigeName}, {zeile.Definition.RohbitrateBitProSekunde:N0} bit/s, ca. {zeile.Definition.GeschaetzteBandbreiteHz:N0} Hz ({zeile.Status}).";

    /// <summary>
    /// Lists every lab mode with bitrate and signal width so the chosen mode can be compared with
    /// the others; the chosen row is marked.
    /// </summary>
    private string ErzeugeEinfachFb2ModusPraxisDetail(Fb2LaborModusZeile? zeile)
    {
        // Only the row whose mode equals the chosen row's mode gets the arrow prefix. When zeile
        // is null, no row is marked.
        var modi = string.Join(", ", Fb2LaborModi.Select(eintrag =>
            $"{(eintrag.Modus == zeile?.Modus ? "→ " : string.Empty)}{eintrag.Definition.Kurzname} {eintrag.Definition.RohbitrateBitProSekunde:N0} bit/s/{eintrag.Definition.GeschaetzteBandbreiteHz:N0} Hz"));
        // An empty lab mode list gives an empty join result, which selects the "none available"
        // message.
        return string.IsNullOrEmpty(modi)
            ? "Keine FB2-Audiomodi in der Oberfläche verfügbar."
            : $"Verfügbare FB2-Audiomodi: {modi}.";
    }

    /// <summary>
    /// Matching ignores case and surrounding spaces, so " Robust " selects Robust. Any other text,
    /// including an empty string, falls back to Normal.
    /// </summary>
    private static Fb2MvpModusStrategie ErmittleEinfachFb2ModusStrategie(string auswahl) => auswahl.Trim().ToLowerInvariant() switch
    {
        "robust" => Fb2MvpModusStrategie.Robust,
        "schnell" => Fb2MvpModusStrategie.Schnell,
        _ => Fb2MvpModusStrategie.Normal
    };

    private void AktualisiereEinfachModusPlan(EinfachFb2ModusPlan plan)
    {
        // Fills the three plan texts from an already computed plan, showing send time with one
        // decimal place.
        EinfachModusPlanStatus = $"FB2-Modusplan: {plan.Definition.AnzeigeName}, ca. {plan.SendezeitSekunden:0.0} s.";
        EinfachModusPlanDetail =
            $"{plan.NutzdatenBytes:N0} Byte Rahmen, {plan.Definition.RohbitrateBitProSekunde:N0} bit/s, " +
            $"ca. {plan.Definition.GeschaetzteBandbreiteHz:N0} Hz. {plan.Begruendung}";
        EinfachModusPlanNaechsteAktion = "Modusplan ist vorbereitet; Sendung startet weiter nur über Warteschlange und Kanalprüfung.";
    }

    /// <summary>
    /// Refreshes the plan preview without sending anything. Typed text takes precedence over queued
    /// jobs, and the preview falls back to a waiting state when neither source supplies a frame.
    /// </summary>
    private void AktualisiereEinfachModusPlanVorschau()
    {
        var ziel = string.Empty;
        var rahmenText = string.Empty;
        if (!string.IsNullOrWhiteSpace(SendeText))
        {
            var sendeZiel = ErmittleBedienzielRufzeichen();
            // A trial FB2 packet frame is encoded only to measure its size. The mode is the simple
            // send mode, or AchtFsk when none is set. The sequence is the next one, clamped to the
            // ushort range, so a _sequenz of 65535 gives 65535 rather than wrapping. The text is
            // trimmed and encoded as UTF-8 for the payload.
            var fb2Rahmen = Fb2RahmenCodec.Kodiere(
                Fb2RahmenArt.Paket,
                ErmittleEinfachFb2Sendemodus()?.Modus ?? Fb2UebertragungsModus.AchtFsk,
                (ushort)Math.Clamp(_sequenz + 1, 0, 65535),
                EigenesRufzeichen,
                sendeZiel,
                Encoding.UTF8.GetBytes(SendeText.Trim()));
            rahmenText = fb2Rahmen.RahmenText;
            ziel = $"Sendetext an {sendeZiel}";
        }
        else
        {
            // Without typed text, the first queued job that needs an ACK and carries frame text is
            // previewed instead.
            var auftrag = Sendewarteschlange.FirstOrDefault(eintrag => eintrag.AckErforderlich && !string.IsNullOrWhiteSpace(eintrag.RahmenText));
            if (auftrag is not null)
            {
                rahmenText = auftrag.RahmenText;
                ziel = $"{auftrag.Typ} an {auftrag.Ziel}";
            }
        }

        if (string.IsNullOrWhiteSpace(rahmenText))
        {
            EinfachModusPlanStatus = "FB2-Modusplan: wartet auf Nachricht.";
            EinfachModusPlanDetail = "Die einfache Nachrichtenvorbereitung wählt nach Paketgröße und Profil einen MVP-Modus bis OFDM schnell.";
            EinfachModusPlanNaechsteAktion = "Nachricht schreiben oder einen ACK-pflichtigen Auftrag vorbereiten.";
            return;
        }

        var plan = ErzeugeEinfachFb2ModusPlan(rahmenText);
        // The proof text is appended only when the frame decodes as FB2. A job holding a legacy
        // frame fails to decode, and its proof text stays empty. The neighbour entry is looked up
        // under the normalized receiver call and is passed as null when absent.
        var produktivAnzeige = Fb2RahmenCodec.VersucheDekodieren(rahmenText, out var fb2Produktivpaket, out _) && fb2Produktivpaket is not null
            ? Fb2ProduktivnachweisPruefung.ErzeugePaketAnzeige(
                fb2Produktivpaket,
                Fb2ProduktivnachweisPruefung.WaehleModus(
                    EigenesRufzeichen,
                    fb2Produktivpaket.Kopf.Empfaenger,
                    plan.Definition.Modus,
                    _fb2NachbarModi.TryGetValue(NormalisiereRufzeichen(fb2Produktivpaket.Kopf.Empfaenger, string.Empty), out var nachbarnachweis) ? nachbarnachweis : null,
                    _fb2StationsProduktivNachweise,
                    _fb2ProduktivNachweise)).Kurztext
            : "";
        EinfachModusPlanStatus = $"FB2-Modusplan: {plan.Definition.AnzeigeName} für {ziel}.";
        EinfachModusPlanDetail =
            $"{plan.NutzdatenBytes:N0} Byte Rahmen, ca. {plan.SendezeitSekunden:0.0} s, " +
            $"{plan.Definition.GeschaetzteBandbreiteHz:N0} Hz. {plan.Begruendung} {produktivAnzeige}";
        EinfachModusPlanNaechsteAktion = "Profil und Kanalbreite prüfen; echte Sendung bleibt an Warteschlange und Kanalprüfung gebunden.";
    }

    /// <summary>
    /// Estimates airtime as bits times a robustness factor divided by raw bitrate, plus 1.2 s, with
    /// 0.8 s as the minimum. The factor is 2.2 for robustness of at least 90, 1.8 for at least 75,
    /// and 1.55 otherwise. For example, 100 bytes at 300 bit/s with robustness 90 gives 800 × 2.2 /
    /// 300 + 1.2 ≈ 7.07 s. A bitrate of 0 is treated as 1, and a byte count below 1 is treated as
    /// 1.
    /// </summary>
    private static double BerechneEinfachFb2SendezeitSekunden(int nutzdatenBytes, Fb2ModusDefinition definition)
    {
        var bits = Math.Max(1, nutzdatenBytes) * 8;
        var faktor = definition.RobustheitProzent >= 90
            ? 2.2
            : definition.RobustheitProzent >= 75 ? 1.8 : 1.55;
        return Math.Max(0.8, bits * faktor / Math.Max(1, definition.RohbitrateBitProSekunde) + 1.2);
    }

    private void AktualisiereEinfachAntwortfuehrung()
    {
        // With no packet received yet, the next step depends only on whether audio input is
        // running.
        if (_letztesEmpfangenesPaket is null)
        {
            EinfachAntwortEmpfang = "Letzter Empfang: noch kein Paket.";
            EinfachAntwortStatus = "Antwort: kein ACK/NACK vorbereitet.";
            EinfachAntwortNaechsteAktion = AudioEingangAktiv
                ? "RX läuft; auf eine Nachricht an die eigene Station warten."
                : "Audioeingang starten, damit eine Antwort vorbereitet werden kann.";
            return;
        }

        var paket = _letztesEmpfangenesPaket;
        var typ = PaketTypText(paket.Typ);
        EinfachAntwortEmpfang = $"Letzter Empfang: {typ} Sequenz {paket.Sequenznummer} von {paket.Absender} an {paket.Empfaenger}.";

        // A reply already in the queue is reported before the answerability check. A queued ACK or
        // NACK therefore always shows as pending, even if the packet would no longer qualify.
        var bestehendeAntwort = FindeAntwortAuftrag(paket);
        if (bestehendeAntwort is not null)
        {
            EinfachAntwortStatus = $"Antwort: {bestehendeAntwort.Typ} für Sequenz {paket.Sequenznummer} an {paket.Absender} liegt in der Warteschlange.";
            EinfachAntwortNaechsteAktion = "Die Sendeautomatik übernimmt die Antwort, sobald Kanalprüfung, PTT-Sicherheit und Audio bereit sind.";
            return;
        }

        if (!IstAntwortfaehigesEmpfangspaket(paket, out var grund))
        {
            EinfachAntwortStatus = "Antwort: nicht nötig - " + grund + ".";
            EinfachAntwortNaechsteAktion = "Normale Nachricht vorbereiten oder weiter RX beobachten.";
            return;
        }

        EinfachAntwortStatus = $"Antwort: OK oder Wiederholen für Sequenz {paket.Sequenznummer} kann vorbereitet werden.";
        EinfachAntwortNaechsteAktion = "OK wird bei brauchbarem Empfang automatisch vorbereitet; Wiederholen bei erkennbarem Fehlerbezug.";
    }

    /// <summary>
    /// The checks run in order, and the first failing one sets the hint: control packets, then
    /// packets for another station, then packets without an ACK request. The out hint is set on
    /// every path.
    /// </summary>
    private bool IstAntwortfaehigesEmpfangspaket(FunkbrueckePaket paket, out string hinweis)
    {
        if (paket.Typ is PaketTyp.Ack or PaketTyp.Nack)
        {
            hinweis = "Steuerpakete werden nicht erneut bestätigt";
            return false;
        }

        if (!IstAnEigeneStation(paket.Empfaenger))
        {
            hinweis = "Paket ist an " + paket.Empfaenger + " gerichtet";
            return false;
        }

        if (!paket.AckErforderlich)
        {
            hinweis = "Paket fordert keine Empfangsbestätigung";
            return false;
        }

        hinweis = "Antwort möglich";
        return true;
    }

    private SendeAuftrag? FindeAntwortAuftrag(FunkbrueckePaket paket, string? typ = null)
    {
        // With typ null, any ACK or NACK job matches. Otherwise only that type matches, ignoring
        // case. A match also needs the same sequence number and a target equal to the packet's
        // sender.
        return Sendewarteschlange.FirstOrDefault(auftrag =>
            (typ is null
                ? auftrag.Typ.Equals("ACK", StringComparison.OrdinalIgnoreCase) || auftrag.Typ.Equals("NACK", StringComparison.OrdinalIgnoreCase)
                : auftrag.Typ.Equals(typ, StringComparison.OrdinalIgnoreCase)) &&
            auftrag.Sequenznummer == paket.Sequenznummer &&
            auftrag.Ziel.Equals(paket.Absender, StringComparison.OrdinalIgnoreCase));
    }

    private SendeAuftrag? FindeFb2AntwortAuftrag(Fb2Rahmen rahmen, string? typ = null)
    {
        // Works like FindeAntwortAuftrag but for FB2 reply job types, compared against the frame
        // header's sequence and sender. Because new FB2 replies are inserted at index 0, the first
        // match is the most recently queued one.
        return Sendewarteschlange.FirstOrDefault(auftrag =>
            (typ is null
                ? auftrag.Typ.Equals("FB2-ACK", StringComparison.OrdinalIgnoreCase) || auftrag.Typ.Equals("FB2-NACK", StringComparison.OrdinalIgnoreCase)
                : auftrag.Typ.Equals(typ, StringComparison.OrdinalIgnoreCase)) &&
            auftrag.Sequenznummer == rahmen.Kopf.Sequenznummer &&
            auftrag.Ziel.Equals(rahmen.Kopf.Absender, StringComparison.OrdinalIgnoreCase));
    }

    private SendeAuftrag? FindeEinfachNutzdatenAuftrag()
    {
        // Picks the first queued data job: it needs an ACK, has a sequence number and frame text,
        // and is not a plain ACK or NACK job.
        return Sendewarteschlange.FirstOrDefault(auftrag =>
            auftrag.AckErforderlich &&
            auftrag.Sequenznummer is not null &&
            !string.IsNullOrWhiteSpace(auftrag.RahmenText) &&
            !auftrag.Typ.Equals("ACK", StringComparison.OrdinalIgnoreCase) &&
            !auftrag.Typ.Equals("NACK", StringComparison.OrdinalIgnoreCase));
    }

    private static string BeschreibeAuftragNutzlast(SendeAuftrag auftrag)
    {
        // The legacy packet format is tried first and FB2 second. The byte count is the UTF-8
        // length of the legacy payload, or the FB2 header's payload size. The payload text is
        // shortened to 90 characters.
        if (FunkbrueckePaketCodec.VersucheDekodieren(auftrag.RahmenText, out var paket, out _) && paket is not null)
        {
            var nutzlast = string.IsNullOrWhiteSpace(paket.Nutzlast)
                ? "keine lesbare Nutzlast"
                : KuerzeText(paket.Nutzlast, 90);
            return $"{System.Text.Encoding.UTF8.GetByteCount(paket.Nutzlast):N0} Nutzdatenbyte(s), {nutzlast}";
        }

        if (Fb2RahmenCodec.VersucheDekodieren(auftrag.RahmenText, out var rahmen, out _) && rahmen is not null)
        {
            var nutzlast = System.Text.Encoding.UTF8.GetString(rahmen.Nutzdaten);
            return $"{rahmen.Kopf.NutzdatenBytes:N0} FB2-Nutzdatenbyte(s), {(string.IsNullOrWhiteSpace(nutzlast) ? "keine lesbare Nutzlast" : KuerzeText(nutzlast, 90))}";
        }

        // When the frame decodes in neither format, only the UTF-8 size of the raw frame text is
        // reported.
        return $"{System.Text.Encoding.UTF8.GetByteCount(auftrag.RahmenText):N0} Rahmenbyte(s)";
    }

    private bool BereiteFb2RueckmeldungFuerRahmen(
        Fb2Rahmen paketRahmen,
        Fb2MvpRueckmeldungArt art,
        string grund,
        Fb2Rahmen? vorbereiteterSteuerRahmen = null)
    {
        var steuerTyp = art == Fb2MvpRueckmeldungArt.Ack ? "ACK" : "NACK";
        var anzeigeTyp = art == Fb2MvpRueckmeldungArt.Ack ? "OK" : "Wiederholen";
        // This is the opposite reply type. When preparing an OK, a queued FB2-NACK for the same
        // frame blocks it, and the reverse is also true, so contradictory replies cannot be queued
        // for one sequence.
        var auftragsTyp = art == Fb2MvpRueckmeldungArt.Ack ? "FB2-NACK" : "FB2-ACK";
        if (FindeFb2AntwortAuftrag(paketRahmen, auftragsTyp) is not null)
        {
            EinfachFb2AntwortStatus = $"FB2-Antwort: {anzeigeTyp} für Sequenz {paketRahmen.Kopf.Sequenznummer} nicht vorbereitet - Gegenantwort liegt bereits bereit.";
            EinfachFb2AntwortDetail = "Vorhandene Antwort prüfen oder aus der Warteschlange entfernen.";
            return false;
        }

        var steuerAuftragsTyp = "FB2-" + steuerTyp;
        // An identical reply already queued is not duplicated. Its frame text still becomes the
        // last ACK frame, and the method returns false because nothing new was queued.
        if (FindeFb2AntwortAuftrag(paketRahmen, steuerAuftragsTyp) is var bestehend && bestehend is not null)
        {
            LetztesAckRahmen = bestehend.RahmenText;
            EinfachFb2AntwortStatus = $"FB2-Antwort: {anzeigeTyp} für Sequenz {paketRahmen.Kopf.Sequenznummer} liegt bereits bereit.";
            EinfachFb2AntwortDetail = "Vorhandene Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt sie nach freiem Kanal.";
            return false;
        }

        // The catalog entry for the received frame's mode is used only for the job and status
        // labels.
        var moduswahl = Fb2ModusKatalog.Hole(paketRahmen.Kopf.Modus);
        // A control frame prepared by the caller is used as given. Otherwise the frame is built
        // from our call to the packet's sender, with the reason text included.
        var steuerRahmen = vorbereiteterSteuerRahmen
            ?? ErzeugeFb2RueckmeldeRahmen(paketRahmen, art, EigenesRufzeichen, paketRahmen.Kopf.Absender, grund);
        LetztesAckRahmen = steuerRahmen.RahmenText;
        // The reply is inserted at the front of the queue, so it is found before any data jobs
        // that wait behind it.
        Sendewarteschlange.Insert(0, new SendeAuftrag(
            steuerAuftragsTyp,
            paketRahmen.Kopf.Absender,
            $"{steuerTyp} Sequenz {paketRahmen.Kopf.Sequenznummer} · {moduswahl.Kurzname}",
            $"FB2 bereit · {moduswahl.AnzeigeName}",
            steuerRahmen.RahmenText,
            false,
            paketRahmen.Kopf.Sequenznummer));
        EinfachFb2AntwortStatus = $"FB2-Antwort: {anzeigeTyp} für Sequenz {paketRahmen.Kopf.Sequenznummer} vorbereitet.";
        EinfachFb2AntwortDetail = $"{moduswahl.AnzeigeName}, Ziel {paketRahmen.Kopf.Absender}; Sendeautomatik aktiv nach Kanalprüfung.";
        EinfachFb2DirektQsoStatus = $"QSO: Antwort {anzeigeTyp} für Sequenz {paketRahmen.Kopf.Sequenznummer} bereit.";
        EinfachFb2DirektQsoDetail = "FunkBrücke sendet die Antwort automatisch aus der Warteschlange, sobald der Kanal frei ist.";
        // The monitor entry shows the control frame's payload checksum as four hex digits.
        FuegePaketMonitorHinzu(
            "TX",
            paketRahmen.Kopf.Sequenznummer.ToString(),
            steuerAuftragsTyp,
            $"FB2-{steuerTyp} an {paketRahmen.Kopf.Absender} vorbereitet, Nutzdaten-CRC {steuerRahmen.Kopf.NutzdatenPruefsumme:X4}");
        FuegeDiagnoseHinzu("FB2-Direkt", "Antwort", EinfachFb2AntwortStatus);
        FuegeFb2DirektFeldtestEintrag("Antwort", steuerAuftragsTyp, EinfachFb2AntwortDetail);
        // True means a new reply job was queued.
        return true;
    }

    private static Fb2Rahmen ErzeugeFb2RueckmeldeRahmen(
        Fb2Rahmen paketRahmen,
        Fb2MvpRueckmeldungArt art,
        string absender,
        string empfaenger,
        string grund)
    {
        return Fb2DirektRueckmeldungRahmen.Erzeuge(paketRahmen, art, absender, empfaenger, grund);
    }

    [RelayCommand]
    private void BereiteEinfachAckAntwort()
    {
        // The FB2 path takes precedence. Once the last FB2 frame passes the check, the method
        // returns after handling it, whether or not a reply was actually queued.
        if (PruefeEinfachFb2AntwortMoeglich("OK", out var fb2Paket) && fb2Paket is not null)
        {
            if (BereiteFb2RueckmeldungFuerRahmen(fb2Paket, Fb2MvpRueckmeldungArt.Ack, "OK"))
            {
                EinfachAntwortStatus = $"Antwort: OK für Sequenz {fb2Paket.Kopf.Sequenznummer} an {fb2Paket.Kopf.Absender} vorbereitet.";
                EinfachAntwortNaechsteAktion = "OK-Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
            }

            AktualisiereEinfachQsoLage();
            AktualisiereEinfachSendefreigabe();
            return;
        }

        // The legacy packet is tried only when the FB2 check failed. This includes the case where
        // no FB2 frame exists, because that case returns false without changing any status.
        if (!PruefeEinfachAntwortMoeglich("OK", out var paket) || paket is null)
        {
            return;
        }

        if (BereiteAckFuerPaketVor(paket))
        {
            EinfachAntwortStatus = $"Antwort: OK für Sequenz {paket.Sequenznummer} an {paket.Absender} vorbereitet.";
            EinfachAntwortNaechsteAktion = "Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
        }

        // QSO state and send approval are refreshed even when no reply was queued, so the view
        // reflects the current status texts.
        AktualisiereEinfachQsoLage();
        AktualisiereEinfachSendefreigabe();
    }

    [RelayCommand]
    private void BereiteEinfachNackAntwort()
    {
        // Mirrors the OK command for a NACK. The FB2 path uses the reason "manuell abgelehnt", and
        // the legacy path uses its own longer reason.
        if (PruefeEinfachFb2AntwortMoeglich("Wiederholen", out var fb2Paket) && fb2Paket is not null)
        {
            if (BereiteFb2RueckmeldungFuerRahmen(fb2Paket, Fb2MvpRueckmeldungArt.Nack, "manuell abgelehnt"))
            {
                EinfachAntwortStatus = $"Antwort: Wiederholen für Sequenz {fb2Paket.Kopf.Sequenznummer} an {fb2Paket.Kopf.Absender} vorbereitet.";
                EinfachAntwortNaechsteAktion = "Wiederholen-Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
            }

            AktualisiereEinfachQsoLage();
            AktualisiereEinfachSendefreigabe();
            return;
        }

        if (!PruefeEinfachAntwortMoeglich("Wiederholen", out var paket) || paket is null)
        {
            return;
        }

        if (BereiteNackFuerPaketVor(paket, "manuell im Einfachbetrieb abgelehnt"))
        {
            EinfachAntwortStatus = $"Antwort: Wiederholen für Sequenz {paket.Sequenznummer} an {paket.Absender} vorbereitet.";
            EinfachAntwortNaechsteAktion = "Wiederholen liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
        }

        AktualisiereEinfachQsoLage();
        AktualisiereEinfachSendefreigabe();
    }

    private bool PruefeEinfachFb2AntwortMoeglich(string antwortTyp, out Fb2Rahmen? rahmen)
    {
        // With no FB2 frame received, the method returns false and leaves the FB2 status
        // untouched, so callers fall through to the legacy packet path.
        rahmen = _letzterEinfachFb2RxPaketRahmen;
        if (rahmen is null)
        {
            return false;
        }

        if (rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            EinfachFb2AntwortStatus = "FB2-Antwort: " + antwortTyp + " nicht möglich - letzter FB2-Rahmen ist kein Paket.";
            EinfachFb2AntwortDetail = "Auf ein FB2-Nutzdatenpaket warten.";
            return false;
        }

        // Frames carrying our own call as sender are echoes and are never answered.
        if (rahmen.Kopf.Absender.Equals(EigenesRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            EinfachFb2AntwortStatus = "FB2-Antwort: " + antwortTyp + " nicht möglich - eigener FB2-Rahmen.";
            EinfachFb2AntwortDetail = "Eigene Echo-Rahmen werden nicht bestätigt.";
            return false;
        }

        // Frames addressed to another station are not answered.
        if (!IstAnEigeneStation(rahmen.Kopf.Empfaenger))
        {
            EinfachFb2AntwortStatus = $"FB2-Antwort: {antwortTyp} nicht möglich - Ziel ist {rahmen.Kopf.Empfaenger}.";
            EinfachFb2AntwortDetail = "Nur FB2-Pakete an diese Station oder ALLE werden direkt beantwortet.";
            return false;
        }

        // Any queued FB2 reply for this frame blocks a new one. The shown type is Wiederholen when
        // the job type contains NACK, and OK otherwise.
        var bestehendeAntwort = FindeFb2AntwortAuftrag(rahmen);
        if (bestehendeAntwort is not null)
        {
            var anzeigeTyp = bestehendeAntwort.Typ.Contains("NACK", StringComparison.OrdinalIgnoreCase) ? "Wiederholen" : "OK";
            EinfachFb2AntwortStatus = $"FB2-Antwort: {anzeigeTyp} für Sequenz {rahmen.Kopf.Sequenznummer} ist bereits vorbereitet.";
            EinfachFb2AntwortDetail = "Vorhandene Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
            return false;
        }

        return true;
    }

    private bool PruefeEinfachAntwortMoeglich(string antwortTyp, out FunkbrueckePaket? paket)
    {
        // Legacy counterpart to the FB2 check, writing to the general reply status instead of the
        // FB2 fields. The same three failure reasons apply, plus the case of no packet at all.
        paket = _letztesEmpfangenesPaket;
        if (paket is null)
        {
            EinfachAntwortStatus = "Antwort: " + antwortTyp + " nicht möglich - noch kein empfangenes Paket.";
            EinfachAntwortNaechsteAktion = "Zuerst RX starten oder einen Empfang simulieren.";
            return false;
        }

        if (!IstAntwortfaehigesEmpfangspaket(paket, out var grund))
        {
            EinfachAntwortStatus = $"Antwort: {antwortTyp} nicht möglich - {grund}.";
            EinfachAntwortNaechsteAktion = "Normale Nachricht vorbereiten oder weiter RX beobachten.";
            return false;
        }

        var bestehendeAntwort = FindeAntwortAuftrag(paket);
        if (bestehendeAntwort is not null)
        {
            var anzeigeTyp = bestehendeAntwort.Typ.Contains("NACK", StringComparison.OrdinalIgnoreCase) ? "Wiederholen" : "OK";
            EinfachAntwortStatus = $"Antwort: {anzeigeTyp} für Sequenz {paket.Sequenznummer} ist bereits vorbereitet.";
            EinfachAntwortNaechsteAktion = "Vorhandene Antwort liegt in der Warteschlange; die Sendeautomatik übernimmt nach freiem Kanal.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// The cases are checked in this order, and the first match wins. A received NACK announces
    /// attempt Wiederholungen + 1. MaxValue as the next check time means no timeout is scheduled,
    /// so a waiting entry with it counts as prepared. Any earlier retry counts as sent.
    /// </summary>
    private static string ErzeugeEinfachWiederholungHinweis(ArqSendeEintrag eintrag, DateTimeOffset jetzt)
    {
        if (eintrag.Status == ArqSendeStatus.Nack)
        {
            return $"Wiederholung: Wiederholen empfangen; die nächste Wiederholung {eintrag.Wiederholungen + 1}/{eintrag.MaximaleWiederholungen} wird vorbereitet.";
        }

        if (eintrag.Status == ArqSendeStatus.Wartet && eintrag.NaechstePruefung == DateTimeOffset.MaxValue)
        {
            return $"Wiederholung: {eintrag.Wiederholungen}/{eintrag.MaximaleWiederholungen} vorbereitet; Sendeautomatik übernimmt nach Kanalprüfung.";
        }

        if (eintrag.Wiederholungen > 0)
        {
            return $"Wiederholung: {eintrag.Wiederholungen}/{eintrag.MaximaleWiederholungen} gesendet; auf OK warten.";
        }

        if (eintrag.NaechstePruefung != DateTimeOffset.MaxValue)
        {
            // The remaining time is rounded up and is never negative. For example, 2.1 s left
            // shows as 3 s, and a passed deadline shows as 0.
            var rest = Math.Max(0, (int)Math.Ceiling((eintrag.NaechstePruefung - jetzt).TotalSeconds));
            return $"Wiederholung: noch nicht fällig; Timeout in ca. {rest} s.";
        }

        return "Wiederholung: nicht aktiv.";
    }

    private FunkbrueckePaket ErzeugeEmpfangsTestPaket(PaketTyp typ, PaketPrioritaet prioritaet, string text)
    {
        // The receive sequence counter is clamped to the ushort range before the cast.
        var sequenz = (ushort)Math.Clamp(_rxSequenz, 0, 65535);
        // Builds a test packet from a fixed sender to our own station, stamped with the current
        // Unix time in seconds.
        return new FunkbrueckePaket(1, typ, prioritaet, sequenz, "DL1ABC", EigenesRufzeichen, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), true, text);
    }
}
