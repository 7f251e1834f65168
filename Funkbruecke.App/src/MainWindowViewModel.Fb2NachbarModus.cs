/*
 * Mode negotiation between FB2 neighbour stations: it reads incoming control frames in two
 * formats, a compact "M" envelope and longer "MP?"/"MP!" payloads, and learns which transfer mode
 * works toward each neighbour and back. The public-facing entry is
 * VerarbeiteFb2NachbarModusSteuerrahmen, which tries the compact envelope first and only then the
 * long payload. Each path updates the shared per-callsign store _fb2NachbarModi through the Merke*
 * helpers, which delegate the merging to Fb2NachbarModusLerner. Probes addressed to this station
 * queue a reply and start the send engine. Status texts, the packet monitor and diagnostics report
 * every outcome.
 */
using System;
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Returns false only when the text is not a directed mode envelope: undecodable, null, of a
    /// type other than "M" (case-insensitive), or a beacon. Then the caller may try other formats.
    /// Once the envelope is accepted it returns true on every path, including a bad inner command,
    /// so the frame counts as consumed.
    /// </summary>
    private bool VerarbeiteFb2KurzModusUmschlag(
        Fb2Rahmen rahmen,
        string text,
        string quelle)
    {
        if (!Fb2UmschlagCodec.VersucheDekodieren(
                text,
                out Fb2Umschlag umschlag,
                out _)
            || umschlag is null
            || !umschlag.Typ.Equals("M", StringComparison.OrdinalIgnoreCase)
            || umschlag.IstBake)
        {
            return false;
        }

        // A command that fails to decode is reported to the monitor with the codec's error text
        // but changes no stored neighbour state.
        if (!Fb2ModusKurzCodec.VersucheDekodieren(
                umschlag.Daten,
                out Fb2ModusKurzBefehl befehl,
                out string fehler)
            || befehl is null)
        {
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: Kurzbefehl verworfen.";
            Fb2NachbarModusAushandlungDetail = fehler;
            FuegePaketMonitorHinzu(
                "RX",
                rahmen.Kopf.Sequenznummer.ToString(),
                "FB2-MODUS-UNGÜLTIG",
                fehler);
            return true;
        }

        // An empty or own callsign (our own echo, for example) is dropped silently after the
        // envelope was accepted, so nothing is learned from ourselves.
        var nachbar = NormalisiereRufzeichen(
            umschlag.AbsenderRufzeichen,
            string.Empty);
        if (string.IsNullOrWhiteSpace(nachbar)
            || nachbar.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // Every valid command, including a rejection, first records the mode as heard on the
        // incoming path (ausgehend false) before the action is examined.
        var definition = Fb2ModusKatalog.Hole(befehl.Modus);
        MerkeFb2NachbarModus(
            nachbar,
            befehl.Modus,
            false,
            "FB2-Moduskurzbefehl RX");
        AktualisiereTeilnehmer(nachbar, "FB2-Nachbar", "Moduskurz", "jetzt");

        // A '?' probe is answered only when the envelope's next hop is this station. Probes
        // between other stations are just logged.
        if (befehl.Aktion == '?')
        {
            if (!umschlag.NaechsterHop.Equals(
                    EigenesRufzeichen,
                    StringComparison.OrdinalIgnoreCase))
            {
                Fb2NachbarModusAushandlungStatus =
                    "FB2-Nachbarmodus: fremde Kurzprobe beobachtet.";
                Fb2NachbarModusAushandlungDetail =
                    nachbar
                    + " testet "
                    + definition.AnzeigeName
                    + " mit "
                    + umschlag.NaechsterHop
                    + "; keine Antwort dieser Station.";
                FuegePaketMonitorHinzu(
                    "RX",
                    rahmen.Kopf.Sequenznummer.ToString(),
                    "FB2-MODUS-PROBE",
                    Fb2NachbarModusAushandlungDetail);
                return true;
            }

            BereiteFb2KurzModusAntwortVor(nachbar, befehl, definition);
            FuegeDiagnoseHinzu(
                "FB2-Nachbarmodus",
                "Kurzprobe",
                quelle + ": " + Fb2NachbarModusAushandlungDetail);
            return true;
        }

        // '+' and '!' both mark the mode as confirmed outbound; they differ only in the source
        // text stored with the entry.
        if (befehl.Aktion == '+' || befehl.Aktion == '!')
        {
            MerkeFb2NachbarModus(
                nachbar,
                befehl.Modus,
                true,
                befehl.Aktion == '!'
                    ? "FB2-Modus kurz festgelegt"
                    : "FB2-Modus kurz bestätigt");
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: "
                + definition.AnzeigeName
                + " kurz bestätigt.";
            Fb2NachbarModusAushandlungDetail =
                nachbar
                + " bestätigt "
                + definition.AnzeigeName
                + " mit Kürzel "
                + umschlag.Daten
                + "; Hin- und Rückweg werden getrennt gespeichert.";
            FuegePaketMonitorHinzu(
                "RX",
                rahmen.Kopf.Sequenznummer.ToString(),
                "FB2-MODUS-ANTWORT",
                Fb2NachbarModusAushandlungDetail);
            FuegeDiagnoseHinzu(
                "FB2-Nachbarmodus",
                "Kurz bestätigt",
                quelle + ": " + Fb2NachbarModusAushandlungDetail);
            return true;
        }

        // Any action other than '?', '+' or '!' falls through to here and is treated as a
        // rejection by the neighbour.
        Fb2NachbarModusAushandlungStatus =
            "FB2-Nachbarmodus: "
            + definition.AnzeigeName
            + " abgelehnt.";
        Fb2NachbarModusAushandlungDetail =
            nachbar
            + " lehnt Kürzel "
            + umschlag.Daten
            + " ab; nächste Nutzsendung muss robuster planen.";
        FuegePaketMonitorHinzu(
            "RX",
            rahmen.Kopf.Sequenznummer.ToString(),
            "FB2-MODUS-ABGELEHNT",
            Fb2NachbarModusAushandlungDetail);
        FuegeDiagnoseHinzu(
            "FB2-Nachbarmodus",
            "Kurz abgelehnt",
            quelle + ": " + Fb2NachbarModusAushandlungDetail);
        return true;
    }

    /// <summary>
    /// Queues at most one pending compact answer per neighbour. It builds a '+' reply that echoes
    /// the probe's mode number and Kennung, and puts it in a control frame sent in the beacon mode,
    /// not the probed mode.
    /// </summary>
    private void BereiteFb2KurzModusAntwortVor(
        string nachbar,
        Fb2ModusKurzBefehl anfrage,
        Fb2ModusDefinition definition)
    {
        // Duplicate guard: an existing queue entry of type FB2-MODUS-ANTWORT for the same target
        // (case-insensitive) suppresses a second one. Repeated probes therefore do not pile up
        // replies.
        if (Sendewarteschlange.Any(
                auftrag => auftrag.Typ.Equals(
                        "FB2-MODUS-ANTWORT",
                        StringComparison.OrdinalIgnoreCase)
                    && auftrag.Ziel.Equals(
                        nachbar,
                        StringComparison.OrdinalIgnoreCase)))
        {
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: Kurzantwort steht bereits an.";
            Fb2NachbarModusAushandlungDetail =
                nachbar + ": keine zweite Kurzantwort einreihen.";
            return;
        }

        // The shared counter is advanced before use. The clamp keeps the cast in range, so any
        // counter above 65535 yields 65535 rather than wrapping.
        _sequenz++;
        var sequenz = (ushort)Math.Clamp(_sequenz, 0, ushort.MaxValue);
        var positiveAntwort = new Fb2ModusKurzBefehl(
            '+',
            anfrage.ModusNummer,
            anfrage.Kennung);
        Fb2Umschlag umschlag = Fb2UmschlagCodec.ErzeugeModusBefehl(
            sequenz,
            EigenesRufzeichen,
            nachbar,
            positiveAntwort);
        // The reply frame is encoded in BakeModus, and the queue entry's mode label comes from
        // that mode, while the text names the probed mode being confirmed.
        var modus = Fb2NachbarModusAushandlung.BakeModus;
        var definitionAntwort = Fb2ModusKatalog.Hole(modus);
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Steuerung,
            modus,
            sequenz,
            EigenesRufzeichen,
            nachbar,
            Encoding.UTF8.GetBytes(Fb2UmschlagCodec.Kodiere(umschlag)));
        string kompressionsHinweis = FormatiereKompressionsHinweis(rahmen);
        // The false argument and the sequence number are passed through to SendeAuftrag as given.
        // The same sequence is used in the envelope, the frame header and the monitor entry.
        Sendewarteschlange.Add(new SendeAuftrag(
            "FB2-MODUS-ANTWORT",
            nachbar,
            "Kurze Modusantwort " + definition.Kurzname,
            "bereit zum Senden · " + definitionAntwort.AnzeigeName,
            rahmen.RahmenText,
            false,
            sequenz,
            kompressionsHinweis,
            definitionAntwort.AnzeigeName));
        LetzterPaketRahmen = rahmen.RahmenText;
        Fb2NachbarModusAushandlungStatus =
            "FB2-Nachbarmodus: Kurzantwort an "
            + nachbar
            + " vorbereitet.";
        Fb2NachbarModusAushandlungDetail =
            definition.AnzeigeName
            + " wird für den Rückweg bestätigt; Antwort bleibt auf "
            + definitionAntwort.AnzeigeName
            + ". "
            + kompressionsHinweis;
        FuegePaketMonitorHinzu(
            "TX",
            sequenz.ToString(),
            "FB2-MODUS-ANTWORT",
            Fb2NachbarModusAushandlungDetail);
        // Starting the send engine here lets the queued answer go out without user action.
        PlaneAutomatischenSendemotor("FB2-Moduskurzantwort vorbereitet");
    }

    /// <summary>
    /// Handles mode-negotiation control frames. Only control frames are considered, and false
    /// means another handler may process the frame.
    /// </summary>
    private bool VerarbeiteFb2NachbarModusSteuerrahmen(
        Fb2Rahmen rahmen,
        string quelle)
    {
        if (rahmen.Kopf.Art != Fb2RahmenArt.Steuerung)
        {
            return false;
        }

        // The payload is read as UTF-8 text because both the compact envelope and the MP payload
        // are text formats.
        var nutzdatenText = Encoding.UTF8.GetString(rahmen.Nutzdaten);
        if (VerarbeiteFb2KurzModusUmschlag(rahmen, nutzdatenText, quelle))
        {
            return true;
        }

        // Only payloads starting exactly with "MP?" or "MP!" (case-sensitive) are claimed.
        // Anything else returns false so that other control handlers can take it.
        if (!nutzdatenText.StartsWith("MP?", StringComparison.Ordinal)
            && !nutzdatenText.StartsWith("MP!", StringComparison.Ordinal))
        {
            return false;
        }

        // The payload must both decode and match the frame header. If PasstZumRahmen fails, its
        // error replaces the decoder's. Either failure consumes the frame without changing any
        // stored mode.
        if (!Fb2NachbarModusNutzdatenCodec.VersucheDekodieren(
                nutzdatenText,
                out Fb2NachbarModusNutzdaten? nutzdaten,
                out string fehler)
            || nutzdaten is null
            || !Fb2NachbarModusNutzdatenCodec.PasstZumRahmen(
                rahmen,
                nutzdaten,
                out fehler))
        {
            // The "UNBEKANNT" fallback only labels the discard message. The learning path below
            // uses an empty fallback and stops on it.
            var absender = NormalisiereRufzeichen(
                rahmen.Kopf.Absender,
                "UNBEKANNT");
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: Steuerrahmen verworfen.";
            Fb2NachbarModusAushandlungDetail =
                absender
                + ": "
                + fehler
                + " Keine Modusfreigabe übernommen.";
            FuegeDiagnoseHinzu(
                "FB2-Nachbarmodus",
                "Verworfen",
                quelle + ": " + Fb2NachbarModusAushandlungDetail);
            FuegePaketMonitorHinzu(
                "RX",
                rahmen.Kopf.Sequenznummer.ToString(),
                "FB2-MODUS-UNGÜLTIG",
                Fb2NachbarModusAushandlungDetail);
            return true;
        }

        var nachbar = NormalisiereRufzeichen(
            rahmen.Kopf.Absender,
            string.Empty);
        if (string.IsNullOrWhiteSpace(nachbar)
            || nachbar.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        var istAntwort = nutzdaten.Art
            == Fb2NachbarModusNutzdatenArt.Antwort;
        var definition = Fb2ModusKatalog.Hole(nutzdaten.ProbeModus);
        // Records when this neighbour last negotiated, keyed by the normalized callsign, before
        // any branching on answer or probe.
        _fb2NachbarModusAushandlungen[nachbar] = DateTimeOffset.UtcNow;
        // For an answer, the peer's AntwortModus is stored as the incoming mode. For a probe, the
        // probed mode is stored. The software version travels along in both cases.
        MerkeFb2NachbarModus(
            nachbar,
            istAntwort
                ? nutzdaten.AntwortModus
                : nutzdaten.ProbeModus,
            false,
            istAntwort
                ? "FB2-Modusantwort RX"
                : "FB2-Modusprobe RX",
            nutzdaten.SoftwareVersion);
        AktualisiereTeilnehmer(nachbar, "FB2-Nachbar", "Modusprobe", "jetzt");

        // An answer confirms the probed mode outbound as well, so after this block both directions
        // are stored separately for the neighbour.
        if (istAntwort)
        {
            MerkeFb2NachbarModus(
                nachbar,
                nutzdaten.ProbeModus,
                true,
                "FB2-Modusantwort bestätigt",
                nutzdaten.SoftwareVersion);
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: "
                + definition.AnzeigeName
                + " bidirektional bestätigt.";
            // An empty or whitespace version is shown as "unbekannt" so the detail text never ends
            // in a blank version.
            var versionBest = string.IsNullOrWhiteSpace(nutzdaten.SoftwareVersion)
                ? "unbekannt"
                : nutzdaten.SoftwareVersion;
            Fb2NachbarModusAushandlungDetail =
                nachbar
                + " hat die Modusprobe beantwortet; Baken bleiben weiter 2-FSK, "
                + "Nutzpakete können diesen Linkmodus verwenden. "
                + "Gegenstelle Version "
                + versionBest
                + ".";
            FuegeDiagnoseHinzu(
                "FB2-Nachbarmodus",
                "Bestätigt",
                quelle + ": " + Fb2NachbarModusAushandlungDetail);
            FuegePaketMonitorHinzu(
                "RX",
                rahmen.Kopf.Sequenznummer.ToString(),
                "FB2-MODUS-ANTWORT",
                Fb2NachbarModusAushandlungDetail);
            return true;
        }

        // Probes aimed at another receiver are logged but never answered, so only the addressed
        // station replies.
        if (!rahmen.Kopf.Empfaenger.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            Fb2NachbarModusAushandlungStatus =
                "FB2-Nachbarmodus: fremde Probe beobachtet.";
            Fb2NachbarModusAushandlungDetail =
                nachbar + " prüft " + definition.AnzeigeName + " mit "
                + rahmen.Kopf.Empfaenger + "; keine Antwort dieser Station.";
            FuegePaketMonitorHinzu(
                "RX",
                rahmen.Kopf.Sequenznummer.ToString(),
                "FB2-MODUS-PROBE",
                Fb2NachbarModusAushandlungDetail);
            return true;
        }

        // eigenerSchnellsterModus takes the fastest mode the current operating profile allows.
        // eigenesProfil then asks for the profile again, so both rely on ErmittleFb2Betriebsprofil
        // returning the same profile both times.
        var eigenerSchnellsterModus = Fb2BetriebsprofilKatalog.Hole(
            ErmittleFb2Betriebsprofil()).SchnellsterErlaubterModus;
        var eigenesProfil = ErmittleFb2Betriebsprofil();
        var gelernterHinweg = ErmittleGelerntenFb2HinwegModus(nachbar);
        // The probed mode is first capped to what our own profile allows.
        var erlaubt = Fb2BetriebsprofilKatalog.BegrenzeModus(
            eigenesProfil,
            nutzdaten.ProbeModus);
        // The return path reuses the learned outbound mode only when one exists and is not faster
        // than the capped probe mode, and it is capped again by the profile. Otherwise the robust
        // beacon mode is used. Example: a learned fast mode and a capped slow probe gives
        // BakeModus, and a learned mode equal to the capped mode gives that mode.
        var zuRueckweg = gelernterHinweg is { } hinweg
                         && !Fb2ModusKatalog.IstSchnellerAls(
                             hinweg,
                             erlaubt)
            ? Fb2BetriebsprofilKatalog.BegrenzeModus(
                eigenesProfil,
                hinweg)
            : Fb2NachbarModusAushandlung.BakeModus;
        // The advertised answer mode is the fastest mode both sides support: our profile's fastest
        // allowed mode against the peer's reported highest common mode.
        var antwort = Fb2ModusKatalog.SchnellsterGemeinsamerModus(
            eigenerSchnellsterModus,
            nutzdaten.HoechsterGemeinsamerModus);
        // The decision carries a 15 second value and an expiry 15 minutes from now, together with
        // the status and detail texts shown while the reply is prepared.
        var entscheidung = new Fb2NachbarModusAushandlungsEntscheidung(
            true,
            Fb2NachbarModusAushandlung.BakeModus,
            erlaubt,
            zuRueckweg,
            antwort,
            TimeSpan.FromSeconds(15),
            DateTimeOffset.UtcNow.AddMinutes(15),
            "FB2-Nachbarmodus: Antwort vorbereiten",
            nachbar
            + " fragt "
            + definition.AnzeigeName
            + " an; diese Station bestätigt mit "
            + Fb2ModusKatalog.Hole(zuRueckweg).AnzeigeName
            + ".",
            "Kompakte Antwort in die Warteschlange legen.");
        // The send engine is scheduled only when BereiteFb2NachbarModusProbeVor reports that it
        // queued something. The frame is consumed either way.
        if (BereiteFb2NachbarModusProbeVor(
                nachbar,
                entscheidung,
                true))
        {
            PlaneAutomatischenSendemotor(
                "FB2-Modusantwort vorbereitet");
        }
        return true;
    }

    /// <summary>
    /// Predicate for queue entries that belong to mode negotiation, matching either the probe or
    /// the answer type case-insensitively.
    /// </summary>
    private static bool IstFb2ModusAushandlungsAuftrag(SendeAuftrag auftrag)
    {
        return auftrag.Typ.Equals(
                   "FB2-MODUS-PROBE",
                   StringComparison.OrdinalIgnoreCase)
               || auftrag.Typ.Equals(
                   "FB2-MODUS-ANTWORT",
                   StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the confirmed outbound mode learned for a callsign. It gives null for empty,
    /// broadcast or own callsigns and for neighbours without a stored entry, and callers then fall
    /// back to the beacon mode.
    /// </summary>
    private Fb2UebertragungsModus? ErmittleGelerntenFb2HinwegModus(string rufzeichen)
    {
        var normalisiert = NormalisiereRufzeichen(rufzeichen, string.Empty);
        if (string.IsNullOrWhiteSpace(normalisiert)
            || normalisiert.Equals(
                BroadcastRufzeichen,
                StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (!_fb2NachbarModi.TryGetValue(
                normalisiert,
                out Fb2NachbarModusStand? stand))
        {
            return null;
        }

        return Fb2NachbarModusLerner.ErmittleBestaetigtenHinweg(stand);
    }

    /// <summary>
    /// Merges a link beacon into the neighbour's stored state. A missing earlier entry is passed on
    /// as null, and the learner builds the first state from it.
    /// </summary>
    private void MerkeFb2NachbarModusAusBake(
        Fb2LinkBake bake,
        string quelle)
    {
        var normalisiert = NormalisiereRufzeichen(
            bake.Rufzeichen,
            string.Empty);
        if (string.IsNullOrWhiteSpace(normalisiert)
            || normalisiert.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        _fb2NachbarModi.TryGetValue(
            normalisiert,
            out Fb2NachbarModusStand? zuvor);
        Fb2NachbarModusStand aktualisiert =
            Fb2NachbarModusLerner.UebernehmeBake(
                zuvor,
                bake,
                DateTimeOffset.UtcNow,
                quelle);
        // The store is replaced with the learner's result rather than changed in place, and the
        // summary text is rebuilt from that same result.
        _fb2NachbarModi[normalisiert] = aktualisiert;
        Fb2NachbarModusSpeicherStatus =
            ErzeugeFb2NachbarModusSpeicherStatus(aktualisiert);
        FuegeDiagnoseHinzu(
            "FB2-Nachbarmodus",
            "Bake",
            Fb2NachbarModusSpeicherStatus);
    }

    /// <summary>
    /// Common update path for frames heard or confirmed. It reads the previous state, merges
    /// through the learner with a single UtcNow timestamp, stores the result, and logs it as
    /// "Hinweg" when ausgehend is true, otherwise as "Rückweg".
    /// </summary>
    private void MerkeFb2NachbarModus(
        string rufzeichen,
        Fb2UebertragungsModus modus,
        bool ausgehend,
        string quelle,
        string softwareVersion = "",
        double? snrDb = null,
        double? frequenzAbweichungHz = null)
    {
        var normalisiert = NormalisiereRufzeichen(
            rufzeichen,
            string.Empty);
        // Own and empty callsigns never get an entry, so the store holds only neighbours.
        if (string.IsNullOrWhiteSpace(normalisiert)
            || normalisiert.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        _fb2NachbarModi.TryGetValue(
            normalisiert,
            out Fb2NachbarModusStand? zuvor);
        Fb2NachbarModusStand aktualisiert =
            Fb2NachbarModusLerner.UebernehmeRahmen(
                zuvor,
                normalisiert,
                modus,
                ausgehend,
                jetzt,
                quelle,
                softwareVersion,
                snrDb,
                frequenzAbweichungHz);
        _fb2NachbarModi[normalisiert] = aktualisiert;
        Fb2NachbarModusSpeicherStatus =
            ErzeugeFb2NachbarModusSpeicherStatus(aktualisiert);
        FuegeDiagnoseHinzu(
            "FB2-Nachbarmodus",
            ausgehend ? "Hinweg" : "Rückweg",
            Fb2NachbarModusSpeicherStatus);
    }

    /// <summary>
    /// Feeds an ACK or NACK with its round-trip time in milliseconds into the neighbour's state.
    /// This keeps the reliability and loss figures shown in the summary current.
    /// </summary>
    private void MerkeFb2NachbarRueckmeldung(
        string rufzeichen,
        Fb2UebertragungsModus modus,
        bool istAck,
        int ackZeitMs,
        string quelle,
        double? snrDb = null,
        double? frequenzAbweichungHz = null)
    {
        var normalisiert = NormalisiereRufzeichen(
            rufzeichen,
            string.Empty);
        if (string.IsNullOrWhiteSpace(normalisiert)
            || normalisiert.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        _fb2NachbarModi.TryGetValue(
            normalisiert,
            out Fb2NachbarModusStand? zuvor);
        Fb2NachbarModusStand aktualisiert =
            Fb2NachbarModusLerner.UebernehmeRueckmeldung(
                zuvor,
                normalisiert,
                modus,
                istAck,
                ackZeitMs,
                jetzt,
                quelle,
                snrDb: snrDb,
                frequenzAbweichungHz: frequenzAbweichungHz);
        _fb2NachbarModi[normalisiert] = aktualisiert;
        Fb2NachbarModusSpeicherStatus =
            ErzeugeFb2NachbarModusSpeicherStatus(aktualisiert);
        FuegeDiagnoseHinzu(
            "FB2-Nachbarmodus",
            istAck ? "ACK" : "NACK",
            Fb2NachbarModusSpeicherStatus);
    }

    /// <summary>
    /// Records a missing response for the given mode. It uses the same read, merge, store and
    /// report sequence as the other Merke* helpers.
    /// </summary>
    private void MerkeFb2NachbarTimeout(
        string rufzeichen,
        Fb2UebertragungsModus modus,
        string quelle)
    {
        var normalisiert = NormalisiereRufzeichen(
            rufzeichen,
            string.Empty);
        if (string.IsNullOrWhiteSpace(normalisiert)
            || normalisiert.Equals(
                EigenesRufzeichen,
                StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        _fb2NachbarModi.TryGetValue(
            normalisiert,
            out Fb2NachbarModusStand? zuvor);
        Fb2NachbarModusStand aktualisiert =
            Fb2NachbarModusLerner.UebernehmeTimeout(
                zuvor,
                normalisiert,
                modus,
                jetzt,
                quelle);
        _fb2NachbarModi[normalisiert] = aktualisiert;
        Fb2NachbarModusSpeicherStatus =
            ErzeugeFb2NachbarModusSpeicherStatus(aktualisiert);
        FuegeDiagnoseHinzu(
            "FB2-Nachbarmodus",
            "Timeout",
            Fb2NachbarModusSpeicherStatus);
    }

    /// <summary>
    /// Builds the one-line summary shown as the neighbour store status. Unknown parts appear as
    /// "noch offen", "offen" or "unbekannt" instead of being left out.
    /// </summary>
    private static string ErzeugeFb2NachbarModusSpeicherStatus(
        Fb2NachbarModusStand stand)
    {
        var hinweg = stand.HinwegModus is { } h
            ? Fb2ModusKatalog.Hole(h).AnzeigeName
            : "noch offen";
        var rueckweg = stand.RueckwegModus is { } r
            ? Fb2ModusKatalog.Hole(r).AnzeigeName
            : "noch offen";
        var beobachtet = stand.GemeldeterMaximalModus is { } m
            ? Fb2ModusKatalog.Hole(m).Kurzname
            : "offen";
        var stabil = stand.StabilerMaximalModus is { } s
            ? Fb2ModusKatalog.Hole(s).Kurzname
            : "offen";
        var version = string.IsNullOrWhiteSpace(stand.SoftwareVersion)
            ? "unbekannt"
            : stand.SoftwareVersion;
        // An ACK time of zero or less is shown as "offen", so only measured times appear in
        // milliseconds.
        var ack = stand.AckZeitMs > 0
            ? $"{stand.AckZeitMs} ms"
            : "offen";
        // SNR keeps one decimal, so 12.34 becomes "12.3 dB".
        var snr = stand.SnrDb is { } snrDb
            ? $"{snrDb:0.0} dB"
            : "unbekannt";
        // The three-part format puts a sign on non-zero whole hertz values: 12.4 becomes "+12 Hz",
        // -3.6 becomes "-4 Hz" and 0 becomes "0 Hz".
        var offset = stand.FrequenzAbweichungHz is { } df
            ? $"{df:+0;-0;0} Hz"
            : "unbekannt";
        // The last-heard time is kept in UTC and converted to local time only for display, with
        // seconds.
        var gehoert = stand.ZuletztGehoert is { } zeit
            ? $"{zeit.ToLocalTime():HH:mm:ss}"
            : "offen";
        return "FB2-Nachbarmodi: "
               + stand.Rufzeichen
               + " Hinweg "
               + hinweg
               + ", Rückweg "
               + rueckweg
               + "; Link "
               + stand.ZuverlaessigkeitProzent
               + " %, Verlust "
               + stand.PaketverlustProzent
               + " %, ACK "
               + ack
               + ", SNR "
               + snr
               + ", Offset "
               + offset
               + ", max "
               + beobachtet
               + ", stabil "
               + stabil
               + ", Version "
               + version
               + ", zuletzt "
               + gehoert
               + "; Quelle "
               + stand.Quelle
               + ".";
    }

    /// <summary>
    /// Stores the direct-QSO state and derives both status texts from it. The detail text appends
    /// the expected answer, the last RX class and the given source.
    /// </summary>
    private void SetzeFb2DirektQsoZustand(
        Fb2DirektQsoZustand zustand,
        string quelle)
    {
        _fb2DirektQsoZustand = zustand;
        EinfachFb2QsoKernStatus = zustand.Kurzstatus;
        EinfachFb2QsoKernDetail =
            zustand.Detail
            + " Erwartung: "
            + zustand.ErwarteteAntwort
            + "; letzter RX: "
            + zustand.LetzteRxKlasse
            + "; Quelle: "
            + quelle
            + ".";
    }

    /// <summary>
    /// Applies a received-frame assessment: the QSO state is set first, then the sorting texts
    /// report the category and the three yes/no decisions from the assessment.
    /// </summary>
    private void UebernehmeFb2DirektRxBewertung(
        Fb2DirektRxBewertung bewertung,
        string quelle)
    {
        SetzeFb2DirektQsoZustand(bewertung.Zustand, quelle);
        EinfachFb2RxSortierungStatus =
            "Empfang einsortieren: "
            + FormatiereFb2DirektRxKategorie(bewertung.Kategorie)
            + ".";
        EinfachFb2RxSortierungDetail =
            bewertung.Detail
            + " Passend zum QSO: "
            + (bewertung.IstPassendZumQso ? "ja" : "nein")
            + "; Antwort vorbereiten: "
            + (bewertung.SollAntwortVorbereiten ? "ja" : "nein")
            + "; Wiederholung: "
            + (bewertung.SollWiederholungVorbereiten ? "ja" : "nein")
            + ".";
    }

    /// <summary>
    /// Maps each known category to its display text. Any value not listed falls back to the enum
    /// name, so new categories still show something readable.
    /// </summary>
    private static string FormatiereFb2DirektRxKategorie(
        Fb2DirektRxKategorie kategorie)
    {
        return kategorie switch
        {
            Fb2DirektRxKategorie.Nutzdaten => "Nutzdaten",
            Fb2DirektRxKategorie.Ok => "OK",
            Fb2DirektRxKategorie.Wiederholen => "Wiederholen",
            Fb2DirektRxKategorie.EigenesEcho => "eigenes Echo",
            Fb2DirektRxKategorie.FalschesZiel => "falsches Ziel",
            Fb2DirektRxKategorie.Duplikat => "Duplikat",
            Fb2DirektRxKategorie.AlteSequenz => "alte Sequenz",
            Fb2DirektRxKategorie.FremdesQso => "fremdes QSO",
            Fb2DirektRxKategorie.Beschaedigt => "beschädigt",
            _ => kategorie.ToString()
        };
    }
}
