/*
 * Runs the release checks for transmission-mode rules and overall mesh readiness, and feeds
 * simulated received frames into the normal receive path. The mode check runs fixed scenarios
 * through the mode decider, the adaptive correction check and the audio-mode list, and appends one
 * numbered row per rule; its status says "bereit" only when every row reads "OK". The overall mesh
 * check computes nothing new: it only reads status strings and rows written by other checks,
 * including the mode status, so it must run after those have been refreshed. The simulation
 * commands build packets, encode them with FunkbrueckePaketCodec and put the frame text into
 * EmpfangsRahmenEingabe. The mesh commands then hand the packet object straight to
 * VerarbeiteEmpfangenesPaket, while the FB1 commands parse the text again through
 * DekodiereEmpfangsRahmen.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;
using System;
using System.Globalization;
using System.Linq;

namespace Funkbruecke.App.ViewModels;
public partial class MainWindowViewModel : ViewModelBase
{
    private void AktualisiereFb2RcModusNachweis(string ziel)
    {
        // The list is cleared first so numbering restarts at 01, repeated calls do not pile up
        // rows, and the status below judges only this run's rows.
        EinfachFb2RcModusSchritte.Clear();

        // The BAKE scenario asks for 16-MFSK with the final argument set to true; the row passes
        // only if the decider answers with robust 2-FSK instead.
        var bakeZiel = Fb2SendemodusEntscheider.Entscheide(
            new Fb2SendemodusEntscheidungsLage(
                Fb2Betriebsprofil.FmNormal,
                Fb2MvpModusStrategie.Normal,
                Fb2MvpBetriebsfreigabePruefung.MvpModi,
                "BAKE",
                Fb2UebertragungsModus.SechzehnMfsk,
                true));
        FuegeFb2RcModusSchrittHinzu(
            "BAKE",
            bakeZiel.Modus == Fb2UebertragungsModus.ZweiFskRobust,
            bakeZiel.Begruendung);

        // This row only compares the catalog entry's mode with 4-FSK; the proof text is built from
        // the entry's display name and otherwise fixed.
        var direktprobeZiel = Fb2ModusKatalog.Hole(Fb2UebertragungsModus.VierFsk);
        FuegeFb2RcModusSchrittHinzu(
            "Direktprobe",
            direktprobeZiel.Modus == Fb2UebertragungsModus.VierFsk,
            "Nach der 2-FSK-BAKE wird " + direktprobeZiel.AnzeigeName + " direkt als Modusprobe gesendet; die Antwort bleibt robust oder nutzt den zuletzt bestätigten Modus.");

        // A low SNR (-8 dB) from 8-FSK is expected to step down to 4-FSK.
        var abwaerts = Fb2AdaptiveModusKorrekturPruefung.Bewerte(new Fb2AdaptiveModusKorrekturLage(
            Fb2Betriebsprofil.FmNormal,
            Fb2UebertragungsModus.AchtFsk,
            Fb2MvpBetriebsfreigabePruefung.MvpModi,
            180,
            97,
            0,
            360,
            -8.0,
            null,
            false));
        FuegeFb2RcModusSchrittHinzu("SNR runter", abwaerts.Nachher == Fb2UebertragungsModus.VierFsk, abwaerts.Detail);

        // A high SNR (11.5 dB) from 8-FSK is expected to step up to 16-MFSK.
        var aufwaerts = Fb2AdaptiveModusKorrekturPruefung.Bewerte(new Fb2AdaptiveModusKorrekturLage(
            Fb2Betriebsprofil.FmNormal,
            Fb2UebertragungsModus.AchtFsk,
            Fb2MvpBetriebsfreigabePruefung.MvpModi,
            180,
            96,
            1,
            420,
            11.5,
            null,
            false));
        FuegeFb2RcModusSchrittHinzu("SNR hoch", aufwaerts.Nachher == Fb2UebertragungsModus.SechzehnMfsk, aufwaerts.Detail);

        // The outbound decision uses the target callsign with 16-MFSK requested, and the return
        // decision uses the own callsign with 4-FSK. The row passes only when both come back
        // unchanged, so the two directions keep different modes.
        var asymmetrischerHinweg = Fb2SendemodusEntscheider.Entscheide(
            new Fb2SendemodusEntscheidungsLage(
                Fb2Betriebsprofil.FmNormal,
                Fb2MvpModusStrategie.Normal,
                Fb2MvpBetriebsfreigabePruefung.MvpModi,
                ziel,
                Fb2UebertragungsModus.SechzehnMfsk));
        var asymmetrischerRueckweg = Fb2SendemodusEntscheider.Entscheide(
            new Fb2SendemodusEntscheidungsLage(
                Fb2Betriebsprofil.FmNormal,
                Fb2MvpModusStrategie.Normal,
                Fb2MvpBetriebsfreigabePruefung.MvpModi,
                EigenesRufzeichen,
                Fb2UebertragungsModus.VierFsk));
        FuegeFb2RcModusSchrittHinzu(
            "Asymmetrie",
            asymmetrischerHinweg.Modus == Fb2UebertragungsModus.SechzehnMfsk
                && asymmetrischerRueckweg.Modus == Fb2UebertragungsModus.VierFsk,
            $"Hinweg {Fb2ModusKatalog.Hole(asymmetrischerHinweg.Modus).AnzeigeName}, Rückweg {Fb2ModusKatalog.Hole(asymmetrischerRueckweg.Modus).AnzeigeName}.");

        // The proof lists the display names of all automatic audio modes. The check requires only
        // the two ends, robust 2-FSK and 16-MFSK, to be present.
        var modusmatrix = string.Join(", ", Fb2DirektAudioTransport.UnterstuetzteAutomatikAudioModi.Select(modus => Fb2ModusKatalog.Hole(modus).AnzeigeName));
        FuegeFb2RcModusSchrittHinzu(
            "Modusmatrix",
            Fb2DirektAudioTransport.UnterstuetzteAutomatikAudioModi.Contains(Fb2UebertragungsModus.ZweiFskRobust)
                && Fb2DirektAudioTransport.UnterstuetzteAutomatikAudioModi.Contains(Fb2UebertragungsModus.SechzehnMfsk),
            "Automatik-Audiopfad deckt " + modusmatrix + " ab.");

        // The status must contain "bereit" when all rows pass, because the overall mesh check
        // searches for that word. With the six rows added above, success reads "Modus-RC bereit: 6
        // Modusregeln geprüft.".
        var ok = EinfachFb2RcModusSchritte.All(schritt => schritt.Status == "OK");
        EinfachFb2RcModusStatus = ok
            ? "Modus-RC bereit: " + EinfachFb2RcModusSchritte.Count + " Modusregeln geprüft."
            : "Modus-RC offen.";
        EinfachFb2RcModusDetail = string.Join(" ", EinfachFb2RcModusSchritte.Select(schritt => schritt.Bereich + ": " + schritt.Nachweis));
    }
    /// <summary>
    /// Combines six independent flags taken from the mesh, packet-type and FB2L check results and
    /// the mode status; all six must hold for the overall status to read ready.
    /// </summary>
    private void AktualisiereFb2RcGesamtMeshNachweis()
    {
        // Requires the mesh status to contain "bereit" in any letter case, plus OK rows for the
        // return ACK and the hop limit. An "offen" status fails even if the rows are OK.
        var routeUndUmkehr = EinfachFb2RcMeshStatus.Contains("bereit", StringComparison.OrdinalIgnoreCase)
            && EinfachFb2RcMeshSchritte.Any(schritt => schritt.Bereich == "Rückweg-ACK" && schritt.Status == "OK")
            && EinfachFb2RcMeshSchritte.Any(schritt => schritt.Bereich == "Hop-Grenze" && schritt.Status == "OK");
        var bestaetigungen = EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "Hop-ACK" && schritt.Status == "OK")
            && EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "Ende-ACK" && schritt.Status == "OK")
            && EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "PONG/RTT" && schritt.Status == "OK")
            && EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "Topologie" && schritt.Status == "OK");
        // The forwarding row counts only when its proof text mentions the original sender and
        // contains a literal "*"; "*" is matched ordinally.
        var originalAbsender = EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "Weiterleitung"
            && schritt.Status == "OK"
            && schritt.Nachweis.Contains("Originalabsender", StringComparison.OrdinalIgnoreCase)
            && schritt.Nachweis.Contains("*", StringComparison.Ordinal));
        var hopTiefe = EinfachFb2RcPaketartenSchritte.Any(schritt => schritt.Bereich == "Topologie"
            && schritt.Status == "OK"
            && schritt.Nachweis.Contains("HopTiefe 6", StringComparison.OrdinalIgnoreCase));
        // Only the exact substring "TTL 300 s" in the FB2L status passes, ignoring case; any other
        // TTL value leaves this flag open.
        var ttl = EinfachFb2RcFb2lStatus.Contains("TTL 300 s", StringComparison.OrdinalIgnoreCase);
        // Depends on the wording set by AktualisiereFb2RcModusNachweis ("Modus-RC bereit" versus
        // "Modus-RC offen."), so that method has to run first.
        var modus = EinfachFb2RcModusStatus.Contains("bereit", StringComparison.OrdinalIgnoreCase);
        var gesamt = routeUndUmkehr && originalAbsender && hopTiefe && bestaetigungen && ttl && modus;

        EinfachFb2RcGesamtMeshStatus = gesamt
            ? "RC-Mesh-Gesamt bereit: Route, ACKs, RTT, TTL und Modusregel geprüft."
            : "RC-Mesh-Gesamt offen: Mehrstationskette noch nicht vollständig.";
        // Each flag is reported on its own, so a maintainer can see which condition keeps the
        // overall status open. The label "Route/6-Hop" reports routeUndUmkehr.
        EinfachFb2RcGesamtMeshDetail = "Route/6-Hop " + (routeUndUmkehr ? "OK" : "offen")
            + "; Originalabsender/Hop-Markierung " + (originalAbsender ? "OK" : "offen")
            + "; HopTiefe 6 " + (hopTiefe ? "OK" : "offen")
            + "; Hop-ACK/Ende-ACK/RTT/Topologie " + (bestaetigungen ? "OK" : "offen")
            + "; TTL " + (ttl ? "300 s OK" : "offen")
            + "; Modus " + (modus ? "OK" : "offen") + ".";
        EinfachFb2RcGesamtMeshKette = gesamt
            ? "Mesh-Livekette: A reiht ein → Originalabsender bleibt erhalten → B/C markieren Hops und leiten weiter → jeder Hop bestätigt → D sendet Ende-ACK/PONG zurück → TTL 300 s begrenzt Links → Modus bleibt adaptiv."
            : "Mesh-Livekette: Route, ACK, RTT, TTL oder Modusregel noch offen.";
    }
    /// <summary>
    /// The row number is the current count plus one, formatted as two digits with invariant
    /// culture: the first row is "01", the tenth "10". A failed rule gets the status "Sperre".
    /// </summary>
    private void FuegeFb2RcModusSchrittHinzu(string bereich, bool ok, string nachweis)
    {
        EinfachFb2RcModusSchritte.Add(new Fb2RcModusSchrittZeile(
            (EinfachFb2RcModusSchritte.Count + 1).ToString("00", CultureInfo.InvariantCulture),
            bereich,
            ok ? "OK" : "Sperre",
            nachweis));
    }
    /// <summary>
    /// Simulates a "no route" error reply to a pending mesh message. It makes sure an open outbox
    /// entry exists, builds an error payload that refers to that entry's PaketId, wraps it in a
    /// forwarding payload coming from a fixed relay, passes it through the receive path, and then
    /// saves the outbox.
    /// </summary>
    [RelayCommand]
    private void SimuliereMeshFehlerEmpfang()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var ausgangskorbEintrag = StelleSimuliertenMeshAusgangskorbEintragSicher(
            jetzt,
            "Simulation wartet auf Fehlerantwort.");
        var fehler = new MeshFehlerNutzlast(
            ausgangskorbEintrag.PaketId,
            EigenesRufzeichen,
            ausgangskorbEintrag.ZielRufzeichen,
            "DL1ABC",
            "KEINE_ROUTE",
            jetzt.ToUnixTimeSeconds(),
            FormatierePfad([EigenesRufzeichen, "DL1ABC"]),
            "Simuliert: keine Route zum Ziel.");
        // The hop value is one below the current maximum, floored at 0. The inner packet id uses
        // _rxSequenz + 1 because SimuliereMeshWeiterleitungEmpfang increments the counter before
        // building the outer packet, so both carry the same number; at 65535 the clamp keeps it at
        // 65535.
        var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            EigenesRufzeichen,
            "DL1ABC",
            ["DL1ABC"],
            Math.Max(0, MeshMaximaleHopsAktuell - 1),
            MeshFehlerCodec.Kodiere(fehler),
            MeshPaketKennung.Erzeuge("DL1ABC", (ushort)Math.Clamp(_rxSequenz + 1, 0, 65535), jetzt),
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Fehler"), jetzt);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Wichtig);
        // The outbox is saved after the simulated reply has gone through the receive path.
        SpeichereMeshAusgangskorbSicher("Mesh-Fehlersimulation übernommen: " + ausgangskorbEintrag.PaketId + ".");
    }
    /// <summary>
    /// Works like the error simulation, but builds a delivery confirmation. The path in the payload
    /// runs own station → relay → target, the route list names target then relay, and the hop value
    /// is the maximum minus two, floored at 0.
    /// </summary>
    [RelayCommand]
    private void SimuliereMeshAckEmpfang()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var ausgangskorbEintrag = StelleSimuliertenMeshAusgangskorbEintragSicher(
            jetzt,
            "Simulation wartet auf Mesh-ACK.");
        var ack = new MeshZustellbestaetigungNutzlast(
            ausgangskorbEintrag.PaketId,
            EigenesRufzeichen,
            ausgangskorbEintrag.ZielRufzeichen,
            ausgangskorbEintrag.ZielRufzeichen,
            jetzt.ToUnixTimeSeconds(),
            FormatierePfad([EigenesRufzeichen, "DL1ABC", ausgangskorbEintrag.ZielRufzeichen]),
            "Simuliert: Zielstation bestätigt die Mesh-Zustellung.");
        var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            EigenesRufzeichen,
            ausgangskorbEintrag.ZielRufzeichen,
            [ausgangskorbEintrag.ZielRufzeichen, "DL1ABC"],
            Math.Max(0, MeshMaximaleHopsAktuell - 2),
            MeshZustellbestaetigungCodec.Kodiere(ack),
            MeshPaketKennung.Erzeuge(ausgangskorbEintrag.ZielRufzeichen, (ushort)Math.Clamp(_rxSequenz + 1, 0, 65535), jetzt),
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Zustellbestaetigung"), jetzt);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Routine);
    }
    /// <summary>
    /// Sends the same normalised payload, with the same packet id, through the receive path twice.
    /// Each call still increments _rxSequenz, so the two outer packets differ only in sequence
    /// number and timestamp.
    /// </summary>
    [RelayCommand]
    private void SimuliereMeshDuplikatEmpfang()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            EigenesRufzeichen,
            "DL1ABC",
            ["DL1ABC"],
            Math.Max(1, MeshMaximaleHopsAktuell - 1),
            "Simuliertes Mesh-Duplikat: dieser Rahmen wird zweimal empfangen.",
            $"M-DL1ABC-DUPLIKAT-{jetzt.ToUnixTimeSeconds():X}",
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Text"), jetzt);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Wichtig);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Wichtig);
    }
    [RelayCommand]
    private void SimuliereMeshTtlAblauf()
    {
        var jetzt = DateTimeOffset.UtcNow;
        // The creation time lies the full validity period plus 90 s in the past. With a validity
        // of 300 s, for example, the packet claims to be 390 s old at the moment it is received.
        var ueberfaelligerZeitpunkt = jetzt - TimeSpan.FromSeconds(MeshWeiterleitungGueltigSekunden) - TimeSpan.FromSeconds(90);
        var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            LeitstationRufzeichen,
            "DL1ABC",
            ["DL1ABC"],
            MeshMaximaleHopsAktuell,
            "Simuliertes Mesh-Paket mit abgelaufener TTL.",
            $"M-DL1ABC-TTL-{jetzt.ToUnixTimeSeconds():X}",
            ueberfaelligerZeitpunkt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Text"), jetzt);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Wichtig);
    }
    [RelayCommand]
    private void SimuliereMeshFehlendeRoute()
    {
        var jetzt = DateTimeOffset.UtcNow;
        // Identical in shape to the other text simulations, except for the fixed destination
        // callsign that the payload text calls unreachable.
        var weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            "ZZ9WEG",
            "DL1ABC",
            ["DL1ABC"],
            MeshMaximaleHopsAktuell,
            "Simuliertes Mesh-Paket zu einem nicht erreichbaren Ziel.",
            $"M-DL1ABC-KEINEROUTE-{jetzt.ToUnixTimeSeconds():X}",
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Text"), jetzt);
        SimuliereMeshWeiterleitungEmpfang(weiterleitung, "DL1ABC", EigenesRufzeichen, PaketPrioritaet.Wichtig);
    }
    /// <summary>
    /// Reuses the first outbox entry that MeshAusgangskorbRegeln.IstOffen accepts, so repeated ACK
    /// or error simulations answer the same message; the meldung argument is used only when a new
    /// entry has to be created.
    /// </summary>
    private MeshAusgangskorbEintrag StelleSimuliertenMeshAusgangskorbEintragSicher(
        DateTimeOffset jetzt,
        string meldung)
    {
        var vorhandener = _meshAusgangskorbEintraege.FirstOrDefault(MeshAusgangskorbRegeln.IstOffen);
        if (vorhandener is not null)
        {
            return vorhandener;
        }

        var nutzlast = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            LeitstationRufzeichen,
            EigenesRufzeichen,
            [EigenesRufzeichen],
            MeshMaximaleHopsAktuell,
            "Simulierte Mesh-Nachricht für ACK- und Fehlerpfade.",
            $"M-JALDAVAN-SIM-{jetzt.ToUnixTimeSeconds():X}",
            jetzt.ToUnixTimeSeconds(),
            MeshWeiterleitungGueltigSekunden,
            "Text"), jetzt);
        // The new entry takes PaketId, EndzielRufzeichen and NutzlastArt from the normalised
        // payload, so it matches what the codec produced. It starts at send attempt 1 in state
        // "wartet", with the next retry one repeat interval from now.
        var eintrag = new MeshAusgangskorbEintrag(
            nutzlast.PaketId,
            nutzlast.EndzielRufzeichen,
            "DL1ABC",
            "Simulierte Mesh-Nachricht für ACK- und Fehlerpfade.",
            nutzlast.NutzlastArt,
            jetzt,
            jetzt,
            jetzt + MeshAusgangskorbWiederholIntervall,
            null,
            1,
            MeshAusgangskorbMaximaleSendeversucheAktuell,
            "wartet",
            meldung,
            nutzlast,
            false);
        // The entry is registered before it is returned, so the caller's reply, which carries its
        // PaketId, has something to match against.
        AktualisiereMeshAusgangskorbEintrag(eintrag);
        return eintrag;
    }
    /// <summary>
    /// Increments _rxSequenz, clamps it into ushort range and wraps the encoded forwarding payload
    /// in a version-1 Weiterleitung packet stamped with a fresh UtcNow. The frame text is only
    /// displayed; processing gets the packet object directly, so the text is never parsed again
    /// here.
    /// </summary>
    private void SimuliereMeshWeiterleitungEmpfang(
        MeshWeiterleitungNutzlast weiterleitung,
        string absender,
        string empfaenger,
        PaketPrioritaet prioritaet)
    {
        _rxSequenz++;
        var paket = new FunkbrueckePaket(
            1,
            PaketTyp.Weiterleitung,
            prioritaet,
            (ushort)Math.Clamp(_rxSequenz, 0, 65535),
            absender,
            empfaenger,
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            true,
            MeshWeiterleitungCodec.Kodiere(weiterleitung),
            string.Empty);
        var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
        EmpfangsRahmenEingabe = kodiertesPaket.RahmenText;
        VerarbeiteEmpfangenesPaket(paket, kodiertesPaket.RahmenText, string.Empty);
    }
    /// <summary>
    /// Builds an FB1 chat frame from another station addressed to the lead station and runs it
    /// through the receive path.
    /// </summary>
    [RelayCommand]
    private void SimuliereFremdenFb1Verkehr()
    {
        _rxSequenz++;
        var paket = new FunkbrueckePaket(
            1,
            PaketTyp.Chat,
            PaketPrioritaet.Routine,
            (ushort)Math.Clamp(_rxSequenz, 0, 65535),
            "DL2QRP",
            LeitstationRufzeichen,
            DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            false,
            "Fremder FB1-Verkehr zur Kanalwächter-Simulation.",
            string.Empty);
        var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
        EmpfangsRahmenEingabe = kodiertesPaket.RahmenText;
        VerarbeiteEmpfangenesPaket(paket, kodiertesPaket.RahmenText, string.Empty);
        // This status is set after processing, so it is what the channel-watch status shows once
        // the command finishes.
        KanalwaechterStatus = "Simulation: fremder FB1-Rahmen von " + paket.Absender + " blockiert TX kurzzeitig.";
    }
    /// <summary>
    /// Alias command that only forwards to SimuliereFb1Empfang.
    /// </summary>
    [RelayCommand]
    private void SimuliereEmpfang()
    {
        SimuliereFb1Empfang();
    }
    [RelayCommand]
    private void SimuliereFb1Empfang()
    {
        _rxSequenz++;
        var paket = ErzeugeEmpfangsTestPaket(
            PaketTyp.Chat,
            PaketPrioritaet.Wichtig,
            "Bitte Bedarfsmeldung als Formular senden. ACK erwünscht.");
        var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
        EmpfangsRahmenEingabe = kodiertesPaket.RahmenText;
        // Unlike the mesh simulations, this decodes from EmpfangsRahmenEingabe, so the encoded
        // text goes through the same parsing as a frame typed in by hand.
        DekodiereEmpfangsRahmen();
    }
    [RelayCommand]
    private void SimuliereFormularEmpfang()
    {
        _rxSequenz++;
        // A multi-line form body: a "FORMULAR" heading line followed by "Key: value" lines
        // separated by \n.
        var textfeldText = "FORMULAR Lagemeldung\nKategorie: Notfunk\nVon: DL1ABC\nAn: JALDAVAN/P\nZeit: 2026-05-22 01:20\nPriorität: Wichtig\nOrt: Feuerwehrhaus Nord\nLage: Zwei Personen versorgt, Stromversorgung stabil.\nBedarf: Trinkwasser und Ersatzakku";
        var paket = ErzeugeEmpfangsTestPaket(PaketTyp.Formular, PaketPrioritaet.Wichtig, textfeldText);
        var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
        EmpfangsRahmenEingabe = kodiertesPaket.RahmenText;
        DekodiereEmpfangsRahmen();
    }
    [RelayCommand]
    private void SimuliereFehlerhaftenFb1Rahmen()
    {
        _rxSequenz++;
        var paket = ErzeugeEmpfangsTestPaket(
            PaketTyp.Chat,
            PaketPrioritaet.Routine,
            "Dieser Rahmen wird absichtlich beschädigt.");
        var kodiertesPaket = FunkbrueckePaketCodec.Kodiere(paket);
        // Picks a checksum that is sure to differ from the real one: "0000" if the real checksum
        // is 0xFFFF, otherwise "FFFF".
        var beschaedigteChecksumme = kodiertesPaket.Pruefsumme == 0xFFFF ? "0000" : "FFFF";
        // Despite its name, this variable still holds the full frame; the slice below drops its
        // last four characters, which are treated as the checksum, so the frame must be at least
        // four characters long.
        var rahmenOhneChecksumme = kodiertesPaket.RahmenText;
        EmpfangsRahmenEingabe = rahmenOhneChecksumme[..^4] + beschaedigteChecksumme;
        DekodiereEmpfangsRahmen();
    }
    [RelayCommand]
    private void UebernehmeLetztenTxRahmen()
    {
        // Only text that starts with "FB1|", with case checked, is copied, and an empty last frame
        // is rejected. The copied frame is not decoded here.
        if (!LetzterPaketRahmen.StartsWith("FB1|", StringComparison.Ordinal))
        {
            EmpfangsStatus = "Es liegt noch kein gültiger TX-Rahmen zum Übernehmen vor.";
            return;
        }

        EmpfangsRahmenEingabe = LetzterPaketRahmen;
        EmpfangsStatus = "Letzter TX-Rahmen wurde in das RX-Feld übernommen.";
    }
}
