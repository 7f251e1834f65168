/*
 * Runs acceptance checks for the FB2 direct audio transport entirely over the lab audio path, with
 * no real radios. A private routine plays a complete two-station QSO: Station A queues and sends a
 * packet as audio, Station B decodes it and sends back an automatic OK, and Station A, back on RX,
 * closes the QSO. That routine stops at the first blocked stage and leaves the later stages null.
 * The Bewerte methods reduce its result to boolean situations for separate checkers or to numbered
 * points. The Pruefe methods combine one or more runs with those evaluations and other checkers
 * into reports whose points are marked "OK" or "Sperre", and which name a blocked point and count
 * the passed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Audio;

namespace Funkbruecke.Infrastructure.Modem;

public static partial class Fb2DirektAudioTransport
{
    /// <summary>
    /// Modes that PruefeKernmodusAudioPraxis walks through one by one, and that
    /// PruefeKernmodusAutomatikMatrix uses when no mode list is given. The order of the array sets
    /// the order of the runs and therefore which mode gets which sequence number.
    /// </summary>
    public static IReadOnlyList<Fb2UebertragungsModus> LauffaehigeKernAudioModi { get; } =
        new[]
        {
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.VierFsk,
            Fb2UebertragungsModus.AchtFsk,
            Fb2UebertragungsModus.SechzehnMfsk
        };

    /// <summary>
    /// Default set of supported modes, passed to the send-order checks of both stations when a run
    /// is given no set of its own. The live send path also tests the frame's mode against it, and
    /// the live mode automation uses it as the candidate set. It currently holds the same four
    /// modes as LauffaehigeKernAudioModi, but callers read the two lists separately.
    /// </summary>
    public static IReadOnlyList<Fb2UebertragungsModus> UnterstuetzteAutomatikAudioModi { get; } =
        new[]
        {
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.VierFsk,
            Fb2UebertragungsModus.AchtFsk,
            Fb2UebertragungsModus.SechzehnMfsk
        };

    /// <summary>
    /// Reduces a QSO run to the nine flags of an MVP completion situation and lets
    /// Fb2DirektMvpAbschlussPruefung decide. Comparisons such as "?.X == true" turn a stage the run
    /// never reached into false instead of throwing.
    /// </summary>
    public static Fb2DirektMvpAbschlussBewertung BewerteMvpAbschluss(
        Fb2DirektAutomatikAudioQsoErgebnis ergebnis)
    {
        // The flags below dereference ergebnis without null checks, so a null argument stops here.
        ArgumentNullException.ThrowIfNull(ergebnis);

        // Counts as received only when the reply frame was decoded and its content was also
        // parsed. A frame whose content could not be read yields false.
        var rueckmeldungEmpfangen = ergebnis.RueckmeldeEmpfang?.Rahmen is not null &&
                                    ergebnis.RueckmeldeInhalt is not null;
        // False whenever a failed run mentions "RX nach TX" case-insensitively in its status, its
        // detail or any step, for example the stop "RX nach TX ist bei Station A nicht aktiv". If
        // there is no such mention, it is true when the run succeeded, when Station A evaluated a
        // return path, or when Station A's post-TX flow allows automatic action.
        var rxNachTxBereit =
            !(!ergebnis.Erfolgreich &&
              (ergebnis.Status.Contains("RX nach TX", StringComparison.OrdinalIgnoreCase) ||
               ergebnis.Detail.Contains("RX nach TX", StringComparison.OrdinalIgnoreCase) ||
               ergebnis.Schritte.Any(schritt =>
                   schritt.Contains("RX nach TX", StringComparison.OrdinalIgnoreCase)))) &&
            (ergebnis.Erfolgreich ||
             ergebnis.StationARueckweg is not null ||
             ergebnis.StationAAblaufNachTx?.DarfAutomatischHandeln == true);

        // The record is positional, so the order of these arguments must match the situation type.
        // Station B's readiness needs three things together: the return path is ready, the send
        // automation may start, and the answer order may go to pre-TX checks. The second access to
        // StationARueckweg does not throw, because it is only evaluated when the category test
        // found a non-null value.
        return Fb2DirektMvpAbschlussPruefung.Bewerte(new Fb2DirektMvpAbschlussLage(
            ergebnis.PaketRahmen,
            ergebnis.StationAAuftrag.DarfVorTxPruefen,
            ergebnis.StationASendeautomatik.DarfStarten,
            ergebnis.PaketTransport?.Erfolgreich == true,
            ergebnis.StationBRx?.Kategorie == Fb2DirektRxKategorie.Nutzdaten,
            ergebnis.StationBAutoOk?.RueckwegBereit == true &&
            ergebnis.StationBSendeautomatik?.DarfStarten == true &&
            ergebnis.StationBAntwortAuftrag?.DarfVorTxPruefen == true,
            rueckmeldungEmpfangen,
            ergebnis.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok &&
            ergebnis.StationARueckweg.Zustand.Abgeschlossen,
            rxNachTxBereit));
    }

    /// <summary>
    /// Builds the eleven-flag end-to-end situation, which is stricter than the MVP completion. Each
    /// stage must have been reached and must also have produced output, for example more than zero
    /// audio samples on both paths and a return frame from Station B.
    /// </summary>
    public static Fb2DirektEndeZuEndeBewertung BewerteEndeZuEndeAutomatik(
        Fb2DirektAutomatikAudioQsoErgebnis ergebnis)
    {
        // Null is rejected up front because the first flags read StationAAuftrag and
        // StationAAblaufVorTx without a null check.
        ArgumentNullException.ThrowIfNull(ergebnis);

        // Lifted comparisons decide the missing stages. "RueckmeldeSendung?.SampleAnzahl > 0" and
        // "RueckmeldeInhalt?.AutomatikGesperrt == false" are false when null. The last flag uses
        // "is not Gesperrt", so a missing Station B flow passes that flag. A run that stopped
        // before Station B is therefore blocked only by the other flags, not by the lock check.
        return Fb2DirektEndeZuEndePruefung.Bewerte(new Fb2DirektEndeZuEndeLage(
            ergebnis.PaketRahmen,
            ergebnis.StationAAuftrag.DarfVorTxPruefen,
            ergebnis.StationAAblaufVorTx.Phase == Fb2DirektAutomatikPhase.AuftragPruefen &&
            ergebnis.StationAAblaufVorTx.DarfAutomatischHandeln &&
            ergebnis.StationASendeautomatik.DarfStarten,
            ergebnis.PaketTransport?.Erfolgreich == true &&
            ergebnis.PaketTransport.Sendung.SampleAnzahl > 0,
            ergebnis.StationBRx?.Kategorie == Fb2DirektRxKategorie.Nutzdaten &&
            ergebnis.StationBRx.SollAntwortVorbereiten,
            ergebnis.StationBAutoOk?.RueckwegBereit == true &&
            ergebnis.StationBAutoOk.RueckmeldeRahmen is not null,
            ergebnis.StationBAutoOk?.RueckwegBereit == true &&
            ergebnis.StationBAblaufVorAntwort?.Phase
                == Fb2DirektAutomatikPhase.AntwortSenden &&
            ergebnis.StationBSendeautomatik?.DarfStarten == true &&
            ergebnis.StationBAntwortAuftrag?.DarfVorTxPruefen == true &&
            ergebnis.RueckmeldeSendung?.SampleAnzahl > 0,
            ergebnis.RueckmeldeEmpfang?.Rahmen is not null &&
            ergebnis.RueckmeldeInhalt is not null &&
            ergebnis.StationARueckweg is not null,
            ergebnis.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok &&
            ergebnis.StationARueckweg.Zustand.Abgeschlossen &&
            ergebnis.RueckmeldeInhalt?.AutomatikGesperrt == false,
            ergebnis.StationAAblaufNachTx?.Phase
                == Fb2DirektAutomatikPhase.WartetAufAntwort &&
            ergebnis.StationAAblaufNachTx.DarfAutomatischHandeln,
            ergebnis.StationAAblaufVorTx.Phase
                != Fb2DirektAutomatikPhase.Gesperrt &&
            ergebnis.StationBAblaufVorAntwort?.Phase
                is not Fb2DirektAutomatikPhase.Gesperrt));
    }

    /// <summary>
    /// Grades the run as a live send path in eight fixed points, from the queue to the return path.
    /// The path is ready only when no point is "Sperre", and the first blocked point supplies both
    /// the status text and the next action.
    /// </summary>
    public static Fb2LiveSendepfadBewertung BewerteLiveSendepfad(
        Fb2DirektAutomatikAudioQsoErgebnis ergebnis)
    {
        ArgumentNullException.ThrowIfNull(ergebnis);

        // The mode definition is fetched once and used only for display names in point 03 and in
        // the summary.
        var modusDefinition = Fb2ModusKatalog.Hole(ergebnis.PaketRahmen.Kopf.Modus);
        // The balance text takes the compression method, the original payload size and the
        // transmitted size from the frame header. Point 02 shows it as its evidence.
        var kompressionBilanz = NutzdatenKompression.FormatiereBilanz(
            ergebnis.PaketRahmen.Kopf.Kompression,
            ergebnis.PaketRahmen.Kopf.NutzdatenBytes,
            ergebnis.PaketRahmen.Kopf.UebertrageneNutzdatenBytes);
        // The points are evaluated in order. Point 02 passes only when 1 ≤ transmitted ≤ original
        // bytes, so 80 of 120 passes and 0 fails. Point 05 needs samples, a successful search and
        // a decoded frame text identical to the planned one. Point 06 lets a missing Station B
        // flow pass but requires Station A's send automation to have no blockade.
        var punkte = new[]
        {
            LivePunkt("01", "Warteschlange",
                ergebnis.StationAAuftrag.DarfVorTxPruefen &&
                ergebnis.StationAAuftrag.Fb2Rahmen?.RahmenText
                    == ergebnis.PaketRahmen.RahmenText,
                $"Fälliger FB2-Auftrag Sequenz {ergebnis.PaketRahmen.Kopf.Sequenznummer} liegt als vollständiger Rahmen vor.",
                "Nachricht im Chat einreihen; der Nutzer sendet nicht direkt per PTT."),
            LivePunkt("02", "Kompression",
                ergebnis.PaketRahmen.Kopf.UebertrageneNutzdatenBytes > 0 &&
                ergebnis.PaketRahmen.Kopf.UebertrageneNutzdatenBytes <= ergebnis.PaketRahmen.Kopf.NutzdatenBytes,
                kompressionBilanz,
                "Nutzdaten vor TX automatisch verpacken und die Bilanz im Auftrag anzeigen."),
            LivePunkt("03", "Modus",
                Fb2DirektAudioTransport.UnterstuetzteAutomatikAudioModi.Contains(ergebnis.PaketRahmen.Kopf.Modus),
                $"{modusDefinition.AnzeigeName} ist für den automatischen Audio-Sendepfad freigegeben.",
                "Modus aus Nachbarmodus, Profil oder Rückfallentscheidung bestimmen."),
            LivePunkt("04", "Vor-TX",
                ergebnis.StationAAblaufVorTx.Phase == Fb2DirektAutomatikPhase.AuftragPruefen &&
                ergebnis.StationAAblaufVorTx.DarfAutomatischHandeln &&
                ergebnis.StationASendeautomatik.DarfStarten,
                $"{ergebnis.StationAAblaufVorTx.Status}; {ergebnis.StationASendeautomatik.Status}",
                "Kanalwache, Horchfenster, Audioausgang und Sendesicherheit vor TX grün bekommen."),
            LivePunkt("05", "Audioausgabe",
                ergebnis.PaketTransport?.Sendung.SampleAnzahl > 0 &&
                ergebnis.PaketTransport.Suche.Erfolgreich &&
                ergebnis.PaketTransport.Empfang?.Rahmen?.RahmenText == ergebnis.PaketRahmen.RahmenText,
                ergebnis.PaketTransport is null
                    ? "Noch kein Audio-TX-Nachweis."
                    : $"Audio-TX {ergebnis.PaketTransport.Sendung.SampleAnzahl:N0} Samples, {ergebnis.PaketTransport.Sendung.DauerSekunden:0.0} s; RX-Suche {ergebnis.PaketTransport.Suche.Meldung} {ergebnis.PaketTransport.Suche.Bilanz.Kurzfassung}",
                "Sendemotor muss den exakt geplanten FB2-Rahmen als Audio ausgeben."),
            LivePunkt("06", "PTT-Automatik",
                ergebnis.StationAAblaufVorTx.Phase != Fb2DirektAutomatikPhase.Gesperrt
                    && ergebnis.StationBAblaufVorAntwort?.Phase is not Fb2DirektAutomatikPhase.Gesperrt
                    && ergebnis.StationASendeautomatik.Blockade
                        == Fb2DirektSendeautomatikBlockade.Keine,
                "Keine manuelle PTT im Livepfad; PTT bleibt an die Sendeautomatik gebunden.",
                "PTT nur aus dem Sendemotor führen und nach TX wieder abschalten."),
            LivePunkt("07", "RX nach TX",
                ergebnis.StationAAblaufNachTx?.Phase == Fb2DirektAutomatikPhase.WartetAufAntwort &&
                ergebnis.StationAAblaufNachTx.DarfAutomatischHandeln,
                ergebnis.StationAAblaufNachTx?.Detail ?? "RX nach TX wurde noch nicht bewertet.",
                "Nach jeder Aussendung sofort wieder Audio-RX, Dauer-RX und Horchfenster aktivieren."),
            LivePunkt("08", "Rückweg",
                ergebnis.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok &&
                ergebnis.StationARueckweg.Zustand.Abgeschlossen,
                ergebnis.StationARueckweg?.Detail ?? "Noch keine passende Rückmeldung.",
                "OK/Wiederholen über denselben RX-Pfad zuordnen.")
        };
        // Status is compared as a string, so "Sperre" must match exactly what LivePunkt produces.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // The summary counts the OK points against all eight, for example "6/8 Punkte bereit", and
        // adds the mode name and the sequence number.
        return new Fb2LiveSendepfadBewertung(
            blockierend is null,
            blockierend is null
                ? "FB2-Live-Sendepfad bereit: Warteschlange, Kompression, Modus, Audio, PTT und RX-Rückkehr passen."
                : $"FB2-Live-Sendepfad gesperrt: {blockierend.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bereit. {modusDefinition.AnzeigeName}, Sequenz {ergebnis.PaketRahmen.Kopf.Sequenznummer}.",
            blockierend?.NaechsteAktion ?? "Livepfad für beaufsichtigtes FB2-Direkt-QSO verwenden und Feldnachweis speichern.",
            punkte);
    }

    /// <summary>
    /// Plays one QSO and grades it together with the station metadata the caller passes in. The run
    /// itself uses only the station names; version, frequency and profile are only compared here as
    /// strings.
    /// </summary>
    public static Fb2DirektZweiStationenPraxisAbnahme PruefeZweiStationenPraxisAbnahme(
        string stationA, string stationB,
        string versionA, string versionB,
        string frequenzA, string frequenzB,
        string profilA, string profilB,
        Fb2UebertragungsModus modus, ushort sequenznummer, string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null, Fb2LaborUebertragung? labor = null, int abtastrate = 48000)
    {
        // Only one run is made, and the live path, end-to-end and MVP evaluations all read this
        // same result, so they cannot disagree about what happened on air.
        var lauf = FuehreAutomatischenZweiInstanzenQsoAus(stationA, stationB, modus, sequenznummer, nachricht, optionen, labor, abtastrate);
        var liveSendepfad = BewerteLiveSendepfad(lauf);
        var endeZuEnde = BewerteEndeZuEndeAutomatik(lauf);
        var mvpAbschluss = BewerteMvpAbschluss(lauf);
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        // The stations are separate only if both names are non-blank and differ after
        // normalisation. "dl1abc" and " DL1ABC " count as the same station and block point 01.
        var stationenGetrennt = !string.IsNullOrWhiteSpace(stationA)
                                && !string.IsNullOrWhiteSpace(stationB)
                                && !string.Equals(NormalisiereVergleichswert(stationA),
                                    NormalisiereVergleichswert(stationB), StringComparison.Ordinal);
        // Compared after trimming, space collapsing and upper-casing. Two blank or null values
        // both normalise to an empty string and therefore count as identical; frequency and
        // profile below behave the same way.
        var versionenIdentisch = string.Equals(NormalisiereVergleichswert(versionA),
            NormalisiereVergleichswert(versionB), StringComparison.Ordinal);
        var frequenzenIdentisch = string.Equals(NormalisiereVergleichswert(frequenzA),
            NormalisiereVergleichswert(frequenzB), StringComparison.Ordinal);
        var profileIdentisch = string.Equals(NormalisiereVergleichswert(profilA),
            NormalisiereVergleichswert(profilB), StringComparison.Ordinal);
        // The automatic OK counts as delivered only if Station B's return path was ready, the
        // decoded reply is an Ack without an automation lock, and Station A classified it as Ok.
        // Reading AutomatikGesperrt after the "?.Art" test does not throw, because a null content
        // already makes the test false.
        var autoOkZugestellt = lauf.StationBAutoOk?.RueckwegBereit == true
                               && lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack
                               && lauf.RueckmeldeInhalt.AutomatikGesperrt == false
                               && lauf.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok;
        // Unlike the end-to-end check, this requires Station B's send automation to exist with no
        // blockade. A run that stopped before Station B therefore fails point 08, while a missing
        // Station B flow still passes its phase test.
        var autoOffenGehalten = lauf.StationASendeautomatik.Blockade == Fb2DirektSendeautomatikBlockade.Keine
                                && lauf.StationAAblaufVorTx.Phase != Fb2DirektAutomatikPhase.Gesperrt
                                && lauf.StationBSendeautomatik?.Blockade == Fb2DirektSendeautomatikBlockade.Keine
                                && lauf.StationBAblaufVorAntwort?.Phase
                                    is not Fb2DirektAutomatikPhase.Gesperrt;

        // Points 01 to 04 come from the string comparisons above, 05 and 06 take over the status
        // and next action of the sub-evaluations, and 07 and 08 use the two flags computed just
        // before.
        var punkte = new[]
        {
            AbnahmePunkt("01", "Stationspaar", stationenGetrennt,
                $"{stationA} und {stationB} sind getrennte FB2-Adressen.",
                "Für A-B-Tests zwei unterschiedliche Rufzeichen/Stationsadressen verwenden."),
            AbnahmePunkt("02", "Version", versionenIdentisch,
                $"Station A {versionA}, Station B {versionB}.",
                "Beide Stationen vor dem Praxistest auf dieselbe Programmversion bringen."),
            AbnahmePunkt("03", "Frequenz", frequenzenIdentisch,
                $"Station A {frequenzA}, Station B {frequenzB}.",
                "Beide Stationen auf dieselbe geprüfte FB2-Frequenz stellen."),
            AbnahmePunkt("04", "Profil", profileIdentisch,
                $"Station A {profilA}, Station B {profilB}.",
                "Beide Stationen mit demselben FB2-Profil betreiben."),
            AbnahmePunkt("05", "Live-Sendepfad", liveSendepfad.IstBereit,
                liveSendepfad.Status, liveSendepfad.NaechsteAktion),
            AbnahmePunkt("06", "Ende-zu-Ende", endeZuEnde.IstVollstaendig,
                endeZuEnde.Status, endeZuEnde.NaechsteAktion),
            AbnahmePunkt("07", "Auto-OK", autoOkZugestellt == true,
                lauf.RueckmeldeInhalt is null
                    ? "Noch keine automatische Rückmeldung."
                    : $"Auto-OK {lauf.RueckmeldeInhalt.Art}, Rückweg {lauf.StationARueckweg?.Kategorie}.",
                "Station B muss OK/Wiederholen automatisch einreihen und Station A muss den Rückweg abschließen."),
            AbnahmePunkt("08", "PTT-Automatik", autoOffenGehalten,
                "A und B bleiben im automatischen TX/RX-Ablauf; der Nutzer reiht nur Nachrichten ein.",
                "PTT vollständig an Sendemotor, Kanalwache und Rückkehr nach RX binden.")
        };

        // Points are checked in array order, so a blocked station pair is reported before a
        // blocked live path.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // The MVP completion is not one of the points but is carried in the result.
        // PruefeDirektesMvpQso reads it for its completion point.
        return new Fb2DirektZweiStationenPraxisAbnahme(
            blockierend is null,
            blockierend is null
                ? "FB2-A-B-Praxisabnahme bestanden."
                : $"FB2-A-B-Praxisabnahme gesperrt: {blockierend.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bestanden. {stationA} zu {stationB}, {modusDefinition.AnzeigeName}, Sequenz {sequenznummer}.",
            blockierend?.NaechsteAktion ?? "Direkt-QSO mit zwei echten Stationen bei niedriger Leistung und aktivem Monitorfenster testen.",
            lauf,
            liveSendepfad,
            endeZuEnde,
            mvpAbschluss,
            punkte);
    }

    /// <summary>
    /// Prueft die Live-Modusautomatik: Profil, Strategie und Nachbarmodus waehlen
    /// den Startmodus, die Linklage korrigiert ihn hoechstens um eine Stufe, und der
    /// automatische Audiolauf muss genau diesen Modus in Rahmen, Auftrag,
    /// Sendemotor und Demodulator tragen.
    /// </summary>
    public static Fb2LiveModusautomatikAbnahme PruefeLiveModusautomatik(
        string stationA,
        string stationB,
        Fb2Betriebsprofil betriebsprofil,
        Fb2MvpModusStrategie strategie,
        Fb2UebertragungsModus? ausgehandelterHinwegModus,
        ushort sequenznummer,
        string nachricht,
        int zuverlaessigkeitProzent = 85,
        int paketverlustProzent = 5,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000,
        IEnumerable<Fb2UebertragungsModus>? technischUnterstuetzteModi = null)
    {
        // Falls back to the default automation modes and removes duplicates. The same array feeds
        // the decision, the correction and the run, so all three see one candidate set.
        var unterstuetzteModi = (technischUnterstuetzteModi
                ?? UnterstuetzteAutomatikAudioModi)
            .Distinct()
            .ToArray();
        // A null message becomes empty, so that both the byte count and the run get a string.
        var noetigeNachricht = nachricht ?? string.Empty;
        // Station B is passed as the neighbour for the start decision, together with the profile,
        // strategy, candidates and an optional negotiated outbound mode.
        var start = Fb2SendemodusEntscheider.Entscheide(new(
            betriebsprofil,
            strategie,
            unterstuetzteModi,
            stationB,
            ausgehandelterHinwegModus));
        // The size is the UTF-8 byte count with a floor of 1. An empty message is treated as one
        // byte, and "äöü" as six. Reliability and loss go in unclamped; only the summary clamps
        // them.
        var adaptiv = Fb2AdaptiveModusKorrekturPruefung.Bewerte(new(
            betriebsprofil,
            start.Modus,
            unterstuetzteModi,
            Math.Max(1, Encoding.UTF8.GetByteCount(noetigeNachricht)),
            zuverlaessigkeitProzent,
            paketverlustProzent));
        // If the correction fails, the run falls back to the start mode. In that case point 02
        // still fails, because it requires a successful correction.
        var vorTxModus = adaptiv.Erfolgreich
            ? adaptiv.Nachher
            : start.Modus;
        // The supported modes are passed on, so Station A's and Station B's send-order checks use
        // the same candidate set as the decision.
        var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
            stationA, stationB, vorTxModus, sequenznummer, noetigeNachricht, optionen, labor, abtastrate, unterstuetzteModi);
        // The live send path is graded on this same run and becomes point 07.
        var livePfad = BewerteLiveSendepfad(lauf);
        // The definition of the final pre-TX mode supplies the name used in the points and in the
        // display text.
        var definition = Fb2ModusKatalog.Hole(vorTxModus);
        var nutzerSehtModus = $"Modus: {definition.AnzeigeName}";

        // Points 04 and 05 check that the final mode appears in the planned frame, in Station A's
        // queued order, in the sent frame and in the decoded frame. If any stage stopped early,
        // its null makes the comparison false.
        var punkte = new[]
        {
            ModusautomatikPunkt("01", "Entscheidung",
                start.Erfolgreich,
                start.Anzeige,
                "Profil, Strategie und Nachbarmodus müssen einen sendbaren FB2-Modus liefern."),
            ModusautomatikPunkt("02", "Adaptive Korrektur",
                adaptiv.Erfolgreich && adaptiv.Nachher == vorTxModus,
                adaptiv.Anzeige,
                "Vor jedem Paket die Linklage neu bewerten und höchstens eine Stufe korrigieren."),
            ModusautomatikPunkt("03", "Profilgrenze",
                Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, vorTxModus),
                $"{definition.AnzeigeName} im Profil {Fb2BetriebsprofilKatalog.Hole(betriebsprofil).AnzeigeName}.",
                "Modus auf das aktive Betriebsprofil begrenzen."),
            ModusautomatikPunkt("04", "Rahmen und Warteschlange",
                lauf.PaketRahmen.Kopf.Modus == vorTxModus
                    && lauf.StationAAuftrag.Fb2Rahmen?.Kopf.Modus == vorTxModus
                    && lauf.StationAAuftrag.DarfVorTxPruefen,
                $"Rahmen Sequenz {lauf.PaketRahmen.Kopf.Sequenznummer}, Auftrag {lauf.StationAAuftrag.Status}",
                "Der erzeugte FB2-Rahmen und der fällige Auftrag müssen denselben Modus tragen."),
            ModusautomatikPunkt("05", "Audio-Sendemotor",
                lauf.PaketTransport?.AusgangsRahmen.Kopf.Modus == vorTxModus
                    && lauf.PaketTransport.Sendung.Rahmen.Kopf.Modus == vorTxModus
                    && lauf.PaketTransport.Empfang?.Rahmen?.Kopf.Modus == vorTxModus,
                lauf.PaketTransport is null
                    ? "Kein Audio-TX-Nachweis."
                    : $"{lauf.PaketTransport.Sendung.DauerSekunden:0.0} s Audio, RX {lauf.PaketTransport.Empfang?.Meldung} {lauf.PaketTransport.Suche.Bilanz.Kurzfassung}",
                "Sendemotor und Demodulator müssen den endgültigen Modus vollständig übernehmen."),
            ModusautomatikPunkt("06", "Nutzeranzeige",
                nutzerSehtModus.Contains(definition.AnzeigeName, StringComparison.Ordinal),
                $"Jeder Auftrag zeigt: {nutzerSehtModus}.",
                "Bei jedem Paket den tatsächlich geplanten Modus sichtbar anzeigen."),
            ModusautomatikPunkt("07", "Livepfad",
                livePfad.IstBereit,
                livePfad.Status, livePfad.NaechsteAktion)
        };
        // The first blocked point in array order sets the status and the next action.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // The summary names both the start mode and the final mode and shows the link figures
        // clamped to 0–100, so inputs of 120 and -5 appear as "100 %/0 %".
        return new Fb2LiveModusautomatikAbnahme(
            blockierend is null,
            blockierend is null
                ? "FB2-Live-Modusautomatik bestanden."
                : $"FB2-Live-Modusautomatik gesperrt: {blockierend.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bestanden. Entscheidung {Fb2ModusKatalog.Hole(start.Modus).AnzeigeName}, endgültig {definition.AnzeigeName}, Link {Math.Clamp(zuverlaessigkeitProzent, 0, 100)} %/{Math.Clamp(paketverlustProzent, 0, 100)} % Verlust.",
            blockierend?.NaechsteAktion ?? "Modusautomatik im echten Sendemotor aktiv lassen und Linkmessungen nach jedem Paket aktualisieren.",
            start,
            adaptiv,
            vorTxModus,
            lauf,
            livePfad,
            punkte);
    }

    /// <summary>
    /// Prueft nur den automatischen Audio-Realpfad ohne Benutzeroberflaeche:
    /// Warteschlange -> Audioausgabe -> Dauer-RX -> Decoder -> Chatzuordnung ->
    /// Monitor-Rohdaten -> Auto-OK -> RX nach TX.
    /// </summary>
    public static Fb2AudioRealpfadAbnahme PruefeAudioRealpfad(
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000,
        IReadOnlyCollection<Fb2UebertragungsModus>? unterstuetzteModi = null)
    {
        // A null set of supported modes is resolved to the defaults inside the run.
        var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
            stationA, stationB, modus, sequenznummer, nachricht, optionen, labor, abtastrate,
            unterstuetzteModi);
        // The definition is used only for display names in point 02 and the summary.
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        // The planned frame's payload is decoded as UTF-8 only so that point 04 can report its
        // character length.
        var text = Encoding.UTF8.GetString(lauf.PaketRahmen.Nutzdaten);
        // The raw texts of the outbound and return frames are what point 05 compares. Both must be
        // non-blank and differ from each other, which shows that two distinct frames were seen.
        var hinwegText = lauf.PaketTransport?.Empfang?.RahmenText;
        var rueckwegText = lauf.RueckmeldeEmpfang?.RahmenText;
        // Point 04 also requires the frame's recipient to equal stationB case-insensitively. Point
        // 07 requires Station A to be waiting for an answer after TX and the return path to be Ok
        // and completed.
        var punkte = new[]
        {
            RealpfadPunkt("01", "Warteschlange zu Rahmen",
                lauf.StationAAuftrag.DarfVorTxPruefen &&
                lauf.StationAAuftrag.Fb2Rahmen?.RahmenText == lauf.PaketRahmen.RahmenText,
                $"Sequenz {lauf.PaketRahmen.Kopf.Sequenznummer} an {lauf.PaketRahmen.Kopf.Empfaenger}; {lauf.StationAAuftrag.Status}",
                "Nachricht zuerst in die TX-Warteschlange legen und daraus den FB2-Rahmen erzeugen."),
            RealpfadPunkt("02", "Modem-Audioausgabe",
                lauf.PaketTransport?.Sendung.SampleAnzahl > 0 &&
                lauf.PaketTransport.Sendung.Rahmen.RahmenText == lauf.PaketRahmen.RahmenText,
                lauf.PaketTransport is null
                    ? "Kein Audioausgabe-Nachweis vorhanden."
                    : $"{modusDefinition.AnzeigeName}, {lauf.PaketTransport.Sendung.SampleAnzahl:N0} Samples, {lauf.PaketTransport.Sendung.DauerSekunden:0.0} s.",
                "Sendemotor muss den geplanten Rahmen unverändert als Audio ausgeben."),
            RealpfadPunkt("03", "Dauer-RX und Decoder",
                lauf.PaketTransport?.Suche.Erfolgreich == true &&
                lauf.PaketTransport.Empfang?.Rahmen?.RahmenText == lauf.PaketRahmen.RahmenText,
                lauf.PaketTransport is null
                    ? "Kein Decoder-Nachweis vorhanden."
                    : $"RX-Suche {lauf.PaketTransport.Suche.Meldung}; {lauf.PaketTransport.Suche.Bilanz.Kurzfassung} Qualität {lauf.PaketTransport.Empfang?.SignalQualitaet:0.000}.",
                "Audioeingang, Dauer-RX und Decoder müssen denselben FB2-Rahmen wiederfinden."),
            RealpfadPunkt("04", "Chat-Zuordnung",
                lauf.StationBRx?.Kategorie == Fb2DirektRxKategorie.Nutzdaten &&
                lauf.StationBRx.SollAntwortVorbereiten &&
                string.Equals(lauf.PaketRahmen.Kopf.Empfaenger, stationB, StringComparison.OrdinalIgnoreCase),
                $"Station B ordnet Nutzdaten als {lauf.StationBRx?.Kategorie}; Textlänge {text.Length} Zeichen.",
                "Nur Nachrichten an das eigene Rufzeichen oder ALLE in den Chat übernehmen."),
            RealpfadPunkt("05", "Monitor-Zuordnung",
                !string.IsNullOrWhiteSpace(hinwegText) && !string.IsNullOrWhiteSpace(rueckwegText) &&
                hinwegText != rueckwegText,
                $"Monitor sieht Hinweg {hinwegText?.Length ?? 0:N0} Zeichen und Rückweg {rueckwegText?.Length ?? 0:N0} Zeichen.",
                "Monitor muss alle FB2-Rahmen anzeigen, unabhängig vom Zielrufzeichen."),
            RealpfadPunkt("06", "Auto-OK-Rückweg",
                lauf.StationBAutoOk?.RueckwegBereit == true &&
                lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack &&
                lauf.StationBAntwortAuftrag?.DarfVorTxPruefen == true,
                lauf.RueckmeldeInhalt is null
                    ? "Keine Rückmeldung dekodiert."
                    : $"Auto-OK für Sequenz {lauf.RueckmeldeInhalt.Sequenznummer}; Antwortauftrag {lauf.StationBAntwortAuftrag?.Status}.",
                "Gegenstation muss OK/Wiederholen automatisch über die Warteschlange zurückgeben."),
            RealpfadPunkt("07", "RX nach TX und Abschluss",
                lauf.StationAAblaufNachTx?.Phase == Fb2DirektAutomatikPhase.WartetAufAntwort &&
                lauf.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok &&
                lauf.StationARueckweg.Zustand.Abgeschlossen,
                lauf.StationARueckweg?.Detail ?? "Der Rückweg hat den Auftrag noch nicht abgeschlossen.",
                "Nach TX sofort wieder RX aktivieren und die Antwort dem offenen QSO zuordnen.")
        };
        // A blocked "RX nach TX und Abschluss" point is reported ahead of any earlier blocked
        // point. Otherwise the first blocked point in array order is used. This lookup depends on
        // the area text exactly as written in the point above.
        var blockierend = punkte.FirstOrDefault(punkt =>
                              punkt.Bereich == "RX nach TX und Abschluss" && punkt.Status == "Sperre")
                          ?? punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // Passing also needs the run itself to succeed. If all seven points are OK but the reply
        // marks automation as locked, no point is blocked and the status names "Automatiklauf"
        // instead.
        var ok = blockierend is null && lauf.Erfolgreich;
        return new Fb2AudioRealpfadAbnahme(
            ok,
            ok
                ? "FB2-Audio-Realpfad bestanden."
                : $"FB2-Audio-Realpfad gesperrt: {blockierend?.Bereich ?? "Automatiklauf"}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Realpfad-Punkte bestanden. {modusDefinition.AnzeigeName}, Sequenz {sequenznummer}, Station {stationA} zu {stationB}.",
            blockierend?.NaechsteAktion ?? "Realpfad im beaufsichtigten Zwei-Stationen-Versuch mit echtem Audioweg verwenden.",
            lauf,
            punkte);
    }

    /// <summary>
    /// Fasst den Stationsgleichstand, den automatischen Audio-Realpfad und die
    /// TX/RX-Zustandsmaschine zum ersten A-B-MVP-Nachweis zusammen.
    /// </summary>
    public static Fb2DirektMvpQsoAbnahme PruefeDirektesMvpQso(
        string stationA,
        string stationB,
        string versionA,
        string versionB,
        string frequenzA,
        string frequenzB,
        string profilA,
        string profilB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2AudioIoPfadLage? audioIoLage = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // Defaults switch on the audio input, audio output, channel-free check and listening
        // window. The state machine below reads the same option values.
        optionen ??= new Fb2DirektAutomatikPraxisoptionen(
            AudioEingangAktiv: true,
            AudioAusgangVorhanden: true,
            KanalFreiPruefungAktiv: true,
            FbHorchfensterAktiv: true);
        // One lab instance is shared by the two runs below.
        labor ??= new Fb2LaborUebertragung();
        // This plays its own QSO run, and PruefeAudioRealpfad below plays a second one with the
        // same sequence number and message. Points 05 to 07 read the first run, while the state
        // machine and points 02 and 04 read the second.
        var zweiStationen = PruefeZweiStationenPraxisAbnahme(
            stationA, stationB, versionA, versionB, frequenzA, frequenzB,
            profilA, profilB, modus, sequenznummer, nachricht, optionen, labor, abtastrate);
        var audioRealpfad = PruefeAudioRealpfad(
            stationA, stationB, modus, sequenznummer, nachricht, optionen, labor, abtastrate);
        // Maps Station A's return-path category to a state-machine event. Any category other than
        // acknowledgement or a damaged frame, including no result at all, counts as a timeout,
        // since no valid return path arrived.
        var ereignis = audioRealpfad.Lauf.StationARueckweg?.Kategorie switch
        {
            Fb2DirektRxKategorie.Ok => Fb2TxRxAntwortereignis.Ack,
            Fb2DirektRxKategorie.Beschaedigt => Fb2TxRxAntwortereignis.Nack,
            _ => Fb2TxRxAntwortereignis.Timeout
        };
        // The state machine receives a fixed situation with one due job, an idle send engine, no
        // FB2 signal before TX and no earlier repeats. Only the option flags and the outcome of the
        // run vary.
        var zustandsmaschine = Fb2TxRxZustandsmaschine.Pruefe(new Fb2TxRxZustandsmaschinenLage(
            sequenznummer,
            new Fb2DirektAutomatikAblaufLage(
                AudioEingangAktiv: optionen.AudioEingangAktiv,
                DauerRxAktiv: true,
                KanalFreiPruefungAktiv: optionen.KanalFreiPruefungAktiv,
                FbHorchfensterAktiv: optionen.FbHorchfensterAktiv,
                HatFaelligenAuftrag: true,
                HatAntwortAuftrag: false,
                HatOffenesQso: false,
                HatTimeoutFaelligeWiederholung: false,
                SendemotorLaeuft: false,
                PttAktiv: optionen.PttAktiv,
                CatBeschaeftigt: optionen.CatBeschaeftigt,
                AudioAusgangVorhanden: optionen.AudioAusgangVorhanden),
            ErzeugeSendeautomatikLage(optionen, true),
            FrequenzFrei: optionen.KanalFreiPruefungAktiv,
            Fb2SignalVorTxErkannt: false,
            RahmenGesendet: audioRealpfad.Lauf.PaketTransport?.Erfolgreich == true,
            RxNachTxWiederAktiv: audioRealpfad.Lauf.StationAAblaufNachTx?.DarfAutomatischHandeln == true,
            Antwortereignis: ereignis,
            BisherigeWiederholungen: 0,
            MaximaleWiederholungen: 3,
            WiederholauftragBereitsBereit: false));

        // Point 01 and points 04 and 07 find sub-points by their area text, such as "Version",
        // "Chat-Zuordnung" or "PTT-Automatik". Renaming an area in the sub-checks would turn these
        // points into "Sperre" without any error.
        var punkte = new[]
        {
            MvpQsoPunkt("01", "Stationsgleichstand",
                zweiStationen.Punkte.Where(punkt =>
                        punkt.Bereich is "Version" or "Frequenz" or "Profil")
                    .All(punkt => punkt.Status == "OK"),
                $"Version {versionA}/{versionB}, Frequenz {frequenzA}/{frequenzB}, Profil {profilA}/{profilB}.",
                "Beide Stationen vor dem ersten QSO auf gleiche Version, Frequenz und Profil bringen."),
            MvpQsoPunkt("02", "Audio-Realpfad", audioRealpfad.IstBestanden,
                audioRealpfad.Status, audioRealpfad.NaechsteAktion),
            MvpQsoPunkt("03", "TX/RX-Zustandsmaschine", zustandsmaschine.IstBestanden,
                zustandsmaschine.Status, zustandsmaschine.NaechsteAktion),
            MvpQsoPunkt("04", "Chat und Monitor",
                audioRealpfad.Punkte.Any(punkt => punkt.Bereich == "Chat-Zuordnung" && punkt.Status == "OK") &&
                audioRealpfad.Punkte.Any(punkt => punkt.Bereich == "Monitor-Zuordnung" && punkt.Status == "OK"),
                "Chat übernimmt eigene Nachricht, Monitor sieht Hinweg und Rückweg.",
                "Chat nur für eigene Ziele/ALLE, Monitor für alle Rahmen verwenden."),
            MvpQsoPunkt("05", "Auto-OK",
                zweiStationen.Lauf.StationBAutoOk?.RueckwegBereit == true &&
                zweiStationen.Lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack,
                zweiStationen.Lauf.RueckmeldeInhalt is null
                    ? "Keine Auto-OK-Rückmeldung."
                    : $"Auto-OK Sequenz {zweiStationen.Lauf.RueckmeldeInhalt.Sequenznummer}.",
                "Gegenstation muss ACK/NACK automatisch über die Warteschlange zurückgeben."),
            MvpQsoPunkt("06", "QSO-Abschluss",
                zweiStationen.MvpAbschluss.IstAbgeschlossen && zweiStationen.EndeZuEnde.IstVollstaendig,
                $"{zweiStationen.MvpAbschluss.Status}; {zweiStationen.EndeZuEnde.Status}",
                "Erstes QSO erst als lauffähig zählen, wenn A den Rückweg abschließt."),
            MvpQsoPunkt("07", "Kein manueller TX",
                zweiStationen.Punkte.Any(punkt => punkt.Bereich == "PTT-Automatik" && punkt.Status == "OK"),
                "Nutzer reiht nur ein; Sendeautomatik führt TX/RX.",
                "Manuelle PTT im MVP-Ablauf gesperrt lassen.")
        };
        // The first blocked point in array order decides the status, and a fully passed check
        // states that the MVP QSO is ready to run.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        return new Fb2DirektMvpQsoAbnahme(
            blockierend is null,
            blockierend is null
                ? "FB2-Direkt-MVP-QSO lauffähig."
                : $"FB2-Direkt-MVP-QSO gesperrt: {blockierend.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} MVP-Punkte bestanden. {stationA} ↔ {stationB}, Sequenz {sequenznummer}.",
            blockierend?.NaechsteAktion ?? "Erstes beaufsichtigtes A-B-QSO mit niedriger Leistung und aktivem Monitor durchführen.",
            zweiStationen,
            audioRealpfad,
            zustandsmaschine,
            punkte);
    }

    /// <summary>
    /// Prueft den produktiven FB2-Sendemotor:
    /// Warteschlange -> Sendefreigabe -> Audio-TX -> TX/RX-Zustandsmaschine,
    /// optional ergaenzt um die Audio-I/O-Abnahme.
    /// </summary>
    public static Fb2ProduktiverSendemotorAbnahme PruefeProduktivenSendemotor(
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2AudioIoPfadLage? audioIoLage = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // Same defaults as the MVP QSO. Because optionen is replaced before use, the state machine
        // and point 04 never see null.
        optionen ??= new Fb2DirektAutomatikPraxisoptionen(
            AudioEingangAktiv: true,
            AudioAusgangVorhanden: true,
            KanalFreiPruefungAktiv: true,
            FbHorchfensterAktiv: true);
        // One run, and every point below, the state machine and the answer point all read it.
        var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
            stationA, stationB, modus, sequenznummer, nachricht, optionen, labor, abtastrate);
        // The same mapping as in the MVP QSO check: Ok gives Ack, Beschaedigt gives Nack, and
        // everything else, including no return path at all, gives Timeout.
        var ereignis = lauf.StationARueckweg?.Kategorie switch
        {
            Fb2DirektRxKategorie.Ok => Fb2TxRxAntwortereignis.Ack,
            Fb2DirektRxKategorie.Beschaedigt => Fb2TxRxAntwortereignis.Nack,
            _ => Fb2TxRxAntwortereignis.Timeout
        };
        // A fixed situation with one due order, an idle send engine and at most three repeats.
        // Only the options, whether the frame was sent, RX after TX and the answer event come from
        // the run.
        var zustandsmaschine = Fb2TxRxZustandsmaschine.Pruefe(new Fb2TxRxZustandsmaschinenLage(
            sequenznummer,
            new Fb2DirektAutomatikAblaufLage(
                AudioEingangAktiv: optionen.AudioEingangAktiv,
                DauerRxAktiv: true,
                KanalFreiPruefungAktiv: optionen.KanalFreiPruefungAktiv,
                FbHorchfensterAktiv: optionen.FbHorchfensterAktiv,
                HatFaelligenAuftrag: true,
                HatAntwortAuftrag: false,
                HatOffenesQso: false,
                HatTimeoutFaelligeWiederholung: false,
                SendemotorLaeuft: false,
                PttAktiv: optionen.PttAktiv,
                CatBeschaeftigt: optionen.CatBeschaeftigt,
                AudioAusgangVorhanden: optionen.AudioAusgangVorhanden),
            ErzeugeSendeautomatikLage(optionen, true),
            FrequenzFrei: optionen.KanalFreiPruefungAktiv,
            Fb2SignalVorTxErkannt: false,
            RahmenGesendet: lauf.PaketTransport?.Erfolgreich == true,
            RxNachTxWiederAktiv: lauf.StationAAblaufNachTx?.DarfAutomatischHandeln == true,
            Antwortereignis: ereignis,
            BisherigeWiederholungen: 0,
            MaximaleWiederholungen: 3,
            WiederholauftragBereitsBereit: false));
        // The audio I/O check runs only when the caller provides a situation for it. Without one,
        // point 08 passes with a note that it is checked separately.
        var audioIo = audioIoLage is null
            ? null
            : Fb2AudioIoPfad.Pruefe(
                audioIoLage,
                stationA,
                stationB,
                modus,
                sequenznummer,
                nachricht,
                labor: labor);
        // Point 04 also blocks when the PTT option is set, even if the send automation reports no
        // blockade. Point 06 needs both an Ack in the content and an Ok classification by Station
        // A.
        var punkte = new[]
        {
            ProduktivSendemotorPunkt("01", "Warteschlangenauftrag",
                lauf.StationAAuftrag.DarfVorTxPruefen &&
                lauf.StationAAuftrag.Fb2Rahmen?.RahmenText == lauf.PaketRahmen.RahmenText,
                $"Sequenz {lauf.PaketRahmen.Kopf.Sequenznummer} liegt als fälliger FB2-Auftrag vor.",
                "Nutzer darf nur einreihen; Sendemotor übernimmt den Auftrag aus der Warteschlange."),
            ProduktivSendemotorPunkt("02", "Vor-TX-Sperren",
                lauf.StationASendeautomatik.DarfStarten &&
                lauf.StationAAblaufVorTx.DarfAutomatischHandeln,
                $"{lauf.StationAAblaufVorTx.Status}; {lauf.StationASendeautomatik.Status}",
                "Kanalprüfung, Horchfenster, Audio und Sendesicherheit vor jeder Aussendung aktivieren."),
            ProduktivSendemotorPunkt("03", "Audio-TX",
                lauf.PaketTransport?.Sendung.SampleAnzahl > 0 &&
                lauf.PaketTransport.Empfang?.Rahmen?.RahmenText == lauf.PaketRahmen.RahmenText,
                lauf.PaketTransport is null
                    ? "Kein Audio-TX-Nachweis."
                    : $"{lauf.PaketTransport.Sendung.SampleAnzahl:N0} Samples, {lauf.PaketTransport.Sendung.DauerSekunden:0.0} s.",
                "Geplanten FB2-Rahmen exakt als Audio ausgeben und lokal wiederfinden."),
            ProduktivSendemotorPunkt("04", "PTT-Führung",
                !optionen.PttAktiv &&
                lauf.StationASendeautomatik.Blockade == Fb2DirektSendeautomatikBlockade.Keine,
                "PTT ist vor und nach dem automatischen Sendemotor nicht manuell aktiv.",
                "PTT ausschließlich durch Sendemotor führen und danach freigeben."),
            ProduktivSendemotorPunkt("05", "RX-Rückkehr",
                lauf.StationAAblaufNachTx?.Phase == Fb2DirektAutomatikPhase.WartetAufAntwort &&
                lauf.StationAAblaufNachTx.DarfAutomatischHandeln,
                lauf.StationAAblaufNachTx?.Detail ?? "RX nach TX nicht bewertet.",
                "Nach TX automatisch Audio-RX, Dauer-RX und Horchfenster wieder aktivieren."),
            ProduktivSendemotorPunkt("06", "Antwort",
                lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack &&
                lauf.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok,
                lauf.RueckmeldeInhalt is null
                    ? "Keine ACK/NACK-Antwort empfangen."
                    : $"Antwort {lauf.RueckmeldeInhalt.Art} für Sequenz {lauf.RueckmeldeInhalt.Sequenznummer}.",
                "ACK/NACK dem offenen Paket eindeutig zuordnen."),
            ProduktivSendemotorPunkt("07", "Zustandsmaschine",
                zustandsmaschine.IstBestanden,
                zustandsmaschine.Status,
                zustandsmaschine.NaechsteAktion),
            ProduktivSendemotorPunkt("08", "Audio-I/O",
                audioIo?.IstBestanden ?? true,
                audioIo?.Status ?? "Audio-I/O wird von der App-Lage getrennt geprüft.",
                audioIo?.NaechsteAktion ?? "Audio-I/O-Abnahme mit echtem Gerätepfad ausführen.")
        };
        // The first blocked point in array order is reported.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // As in the realpath check, a run that failed with all points OK is reported as blocked at
        // "Automatiklauf".
        var ok = blockierend is null && lauf.Erfolgreich;
        return new Fb2ProduktiverSendemotorAbnahme(
            ok,
            ok
                ? "FB2-produktiver Sendemotor bereit."
                : $"FB2-produktiver Sendemotor gesperrt: {blockierend?.Bereich ?? "Automatiklauf"}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Sendemotor-Punkte bestanden. {Fb2ModusKatalog.Hole(modus).AnzeigeName}, Sequenz {sequenznummer}.",
            blockierend?.NaechsteAktion ?? "Sendemotor im beaufsichtigten Test mit echter CAT-PTT-Freigabe verwenden.",
            lauf,
            zustandsmaschine,
            audioIo,
            punkte);
    }

    /// <summary>
    /// Prueft RX und Monitor als eigenen Pfadnachweis. FB-Rahmen werden
    /// empfangen, CRC/Ziel werden geprueft, Chatdaten getrennt von
    /// Monitorrohdaten behandelt und eine Antwort vorbereitet.
    /// </summary>
    public static Fb2ProduktiverRxPfadAbnahme PruefeProduktivenRxPfad(
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // Defaults apply only when no options are passed. Point 01 reads AudioEingangAktiv from
        // whichever options are in effect.
        optionen ??= new Fb2DirektAutomatikPraxisoptionen(
            AudioEingangAktiv: true,
            AudioAusgangVorhanden: true,
            KanalFreiPruefungAktiv: true,
            FbHorchfensterAktiv: true);
        // One run; every RX point reads its outbound and return stages.
        var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
            stationA, stationB, modus, sequenznummer, nachricht, optionen, labor, abtastrate);
        // Point 01 compares the pre-TX phase with the enum's default value. Point 03 compares the
        // payload checksum of the decoded frame with the planned one and requires the recipient to
        // be stationB. Point 05 only needs non-blank raw texts on both paths.
        var punkte = new[]
        {
            ProduktivRxPunkt("01", "Dauer-RX",
                optionen.AudioEingangAktiv && lauf.StationAAblaufVorTx.Phase != default,
                "Audioeingang und FB2-Dauer-RX sind vor dem Lauf aktiv.",
                "Dauer-RX vor jedem Sende- und Empfangslauf aktivieren."),
            ProduktivRxPunkt("02", "Rahmenerkennung",
                lauf.PaketTransport?.Suche.Erfolgreich == true &&
                lauf.PaketTransport.Empfang?.Rahmen is not null,
                lauf.PaketTransport?.Suche.Meldung ?? "Kein RX-Suchergebnis.",
                "FB2-Rahmen im Audiosignal sicher erkennen."),
            ProduktivRxPunkt("03", "CRC und Ziel",
                lauf.PaketTransport?.Empfang?.Rahmen?.Kopf.NutzdatenPruefsumme
                    == lauf.PaketRahmen.Kopf.NutzdatenPruefsumme &&
                string.Equals(lauf.PaketRahmen.Kopf.Empfaenger, stationB, StringComparison.OrdinalIgnoreCase),
                $"Ziel {lauf.PaketRahmen.Kopf.Empfaenger}, Sequenz {lauf.PaketRahmen.Kopf.Sequenznummer}.",
                "Nur gültige Rahmen an eigenes Rufzeichen oder ALLE in den Chat übernehmen."),
            ProduktivRxPunkt("04", "Chat-Zustellung",
                lauf.StationBRx?.Kategorie == Fb2DirektRxKategorie.Nutzdaten &&
                lauf.StationBRx.SollAntwortVorbereiten,
                lauf.StationBRx?.Detail ?? "Keine RX-Bewertung.",
                "Nutzdaten an die Zielstation als Chatnachricht annehmen."),
            ProduktivRxPunkt("05", "Monitor",
                !string.IsNullOrWhiteSpace(lauf.PaketTransport?.Empfang?.RahmenText) &&
                !string.IsNullOrWhiteSpace(lauf.RueckmeldeEmpfang?.RahmenText),
                "Monitor-Rohdaten für Hinweg und Rückweg sind vorhanden.",
                "Alle empfangenen Rahmen unabhängig vom Ziel im Monitor anzeigen."),
            ProduktivRxPunkt("06", "Auto-Antwort",
                lauf.StationBAutoOk?.RueckwegBereit == true &&
                lauf.StationBAntwortAuftrag?.DarfVorTxPruefen == true,
                lauf.StationBAutoOk?.Detail ?? "Keine Auto-Antwort vorbereitet.",
                "Nach gültigem Nutzdaten-RX automatisch OK oder Wiederholen in die Warteschlange legen."),
            ProduktivRxPunkt("07", "Rückweg-Zuordnung",
                lauf.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok &&
                lauf.StationARueckweg.Zustand.Abgeschlossen,
                lauf.StationARueckweg?.Detail ?? "Rückweg nicht abgeschlossen.",
                "ACK/NACK auf dem gleichen RX-Pfad dem offenen Auftrag zuordnen.")
        };
        // The first blocked point in array order is reported.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // A failed run with no blocked point is again reported as "Automatiklauf".
        var ok = blockierend is null && lauf.Erfolgreich;
        return new Fb2ProduktiverRxPfadAbnahme(
            ok,
            ok
                ? "FB2-produktiver RX-Pfad bereit."
                : $"FB2-produktiver RX-Pfad gesperrt: {blockierend?.Bereich ?? "Automatiklauf"}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} RX-Punkte bestanden. {stationA} zu {stationB}, {Fb2ModusKatalog.Hole(modus).AnzeigeName}.",
            blockierend?.NaechsteAktion ?? "RX-Pfad im Direkt-QSO und Mesh-Monitor aktiv verwenden.",
            lauf,
            punkte);
    }

    /// <summary>
    /// Verbindet Bake-Modus, Moduskopplung und den ersten Nutzpaket-Durchlauf:
    /// Die Bake laeuft robust, Probe und Version muessen bestaetigt sein, und der
    /// produktive Sendemotor muss genau den ausgehandelten Nutzpaketmodus verwenden.
    /// </summary>
    public static Fb2AushandlungNutzpaketAbnahme PruefeAushandlungMitNutzpaket(
        Fb2NachbarModusAushandlungsLage lage,
        string softwareVersion,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen = null,
        Fb2AudioIoPfadLage? audioIoLage = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // The situation supplies the stations and the profile maxima, so it must be present before
        // anything else is read.
        ArgumentNullException.ThrowIfNull(lage);
        // The coupling check gets the fastest mode that both profile maxima allow, as chosen by
        // the mode catalogue.
        var kopplung = Fb2NachbarModusAushandlung.PruefeBakeUndModusKopplung(
            lage, softwareVersion,
            Fb2ModusKatalog.SchnellsterGemeinsamerModus(
                lage.EigenerProfilMaximalModus,
                lage.GemeldeterProfilMaximalModus));
        // This negotiated payload mode drives the send-engine run, and point 04 checks it against
        // the frame sent.
        var nutzmodus = kopplung.Praxis.NutzpaketModus;

        // The nested send-engine check performs the QSO run. Points 04, 05 and 07 read its run
        // through lauf.Lauf.
        var lauf = PruefeProduktivenSendemotor(
            lage.EigeneStation, lage.NachbarStation, nutzmodus,
            sequenznummer, nachricht, optionen, audioIoLage, labor, abtastrate);
        // Point 01 requires the beacon mode to equal the negotiation's fixed beacon mode. Point 03
        // requires both directions of the probe to report exactly the local software version; a
        // missing report compares as null and fails.
        var punkte = new[]
        {
            AushandlungPunkt("01", "Bake robust",
                kopplung.Praxis.Entscheidung.BakeModus == Fb2NachbarModusAushandlung.BakeModus,
                "Bake läuft in " + Fb2ModusKatalog.Hole(kopplung.Praxis.Entscheidung.BakeModus).AnzeigeName + ".",
                "Mesh-Baken immer in 2-FSK robust senden."),
            AushandlungPunkt("02", "Probe bestätigt",
                kopplung.IstBestanden,
                kopplung.Status,
                kopplung.NaechsteAktion),
            AushandlungPunkt("03", "Version",
                kopplung.Praxis.EigeneStationSiehtNachbar?.SoftwareVersion == softwareVersion &&
                kopplung.Praxis.NachbarSiehtEigeneStation?.SoftwareVersion == softwareVersion,
                $"Version lokal {softwareVersion}, Nachbarstand {kopplung.Praxis.EigeneStationSiehtNachbar?.SoftwareVersion ?? "offen"}.",
                "Softwareversion in Probe und Antwort mitführen."),
            AushandlungPunkt("04", "Nutzmodus",
                lauf.Lauf.PaketRahmen.Kopf.Modus == nutzmodus &&
                lauf.Lauf.PaketTransport?.Sendung.Rahmen.Kopf.Modus == nutzmodus,
                "Nutzpaket läuft in " + Fb2ModusKatalog.Hole(nutzmodus).AnzeigeName + ".",
                "Nach bestätigter Antwort den ausgehandelten Modus im Nutzpaket verwenden."),
            AushandlungPunkt("05", "Produktiver Pfad", lauf.IstBestanden, lauf.Status,
                lauf.NaechsteAktion),
            AushandlungPunkt("06", "Keine schnelle Sendung ohne Probe",
                kopplung.Praxis.Entscheidung.SollProbeEinplanen,
                kopplung.Praxis.Entscheidung.Detail,
                "Bei belegtem Kanal oder Drosselung keinen schnelleren Nutzmodus senden."),
            AushandlungPunkt("07", "RX-Rückkehr",
                lauf.Lauf.StationAAblaufNachTx?.DarfAutomatischHandeln == true,
                lauf.Lauf.StationAAblaufNachTx?.Detail ?? "RX nach TX offen.",
                "Nach Nutzpaket sofort wieder auf Empfang gehen.")
        };
        // The first blocked point in array order is reported. The status is built by concatenation
        // instead of interpolation, with the same effect.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        return new Fb2AushandlungNutzpaketAbnahme(
            blockierend is null,
            blockierend is null
                ? "FB2-Aushandlung mit Nutzpaket bestanden."
                : "FB2-Aushandlung mit Nutzpaket gesperrt: " + blockierend.Bereich + ".",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bestanden. Nutzmodus {Fb2ModusKatalog.Hole(nutzmodus).AnzeigeName}, Sequenz {sequenznummer}.",
            blockierend?.NaechsteAktion ?? "Ausgehandelten Nutzmodus im nächsten automatischen Paket verwenden und Linklage danach neu bewerten.",
            kopplung,
            lauf,
            punkte);
    }


    /// <summary>
    /// Prueft nacheinander einen echten Audio-FB-Hinweg,
    /// Auto-OK-Rueckweg und RX nach TX fuer jeden lauffaehigen FB2-Kernmodus.
    /// </summary>
    public static Fb2DirektAudioKernmodusAbnahme PruefeKernmodusAudioPraxis(
        string stationA,
        string stationB,
        ushort startSequenznummer,
        double mindestQualitaet = 0.000001,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // One lab instance is reused for every mode.
        var laborwerte = labor ?? new Fb2LaborUebertragung();
        // The list collects one point per mode, in the order of LauffaehigeKernAudioModi.
        var punkte = new List<Fb2DirektAudioKernmodusAbnahmePunkt>();
        // Each mode takes the next sequence number. A start of 100 gives 100, 101, 102 and 103.
        // The ushort increment is unchecked here, so 65535 is followed by 0.
        var nextSequenznummer = startSequenznummer;

        foreach (var modus in LauffaehigeKernAudioModi)
        {
            var definition = Fb2ModusKatalog.Hole(modus);
            // Null options mean the run uses its own default options, not the ones from the MVP
            // and production checks. The message embeds the mode's short name.
            var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
                stationA, stationB, modus, nextSequenznummer++,
                $"FB2-Kernmodus-Praxisabnahme {definition.Kurzname}: Paket, Rückweg, RX-nach-TX und Auto-OK.",
                null, laborwerte, abtastrate);
            // A missing reception counts as quality 0.0. With the default threshold of 0.000001, a
            // missing outbound or return decode therefore always fails this mode.
            var paketQualitaet = lauf.PaketTransport?.Empfang?.SignalQualitaet ?? 0.0;
            var rueckwegQualitaet = lauf.RueckmeldeEmpfang?.SignalQualitaet ?? 0.0;

            // Besides the thresholds, the mode needs a successful run, audio samples on both
            // paths, an Ack reply, and an Ok classification by Station A.
            var erfolgreichGemessen = lauf.Erfolgreich &&
                                       paketQualitaet >= mindestQualitaet &&
                                       rueckwegQualitaet >= mindestQualitaet &&
                                       lauf.PaketTransport?.Sendung.SampleAnzahl > 0 &&
                                       lauf.RueckmeldeSendung?.SampleAnzahl > 0 &&
                                       lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack &&
                                       lauf.StationARueckweg?.Kategorie == Fb2DirektRxKategorie.Ok;

            // Failed points report the run status with both qualities to one decimal place, so a
            // small but passing quality can still show as 0.0.
            punkte.Add(new Fb2DirektAudioKernmodusAbnahmePunkt(
                modus,
                definition.Kurzname,
                erfolgreichGemessen ? "OK" : "Sperre",
                paketQualitaet,
                rueckwegQualitaet,
                erfolgreichGemessen
                    ? $"{definition.Kurzname}: Paket und OK-Rückweg wurden über Audio erkannt; RX nach TX ist Teil des Automatiklaufs."
                    : $"{definition.Kurzname}: {lauf.Status} Paketqualität {paketQualitaet:0.0}, Rückwegqualität {rueckwegQualitaet:0.0}.",
                erfolgreichGemessen
                    ? "Modus für echten Zwei-Stationen-Test zulassen."
                    : "Audiopegel, Filter, Abtastrate und Suchfenster für diesen Modus prüfen."));
        }

        // The first mode that failed blocks the whole acceptance.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // With the fixed mode list the point list is never empty, so passing means every mode
        // passed.
        var ok = blockierend is null;
        return new Fb2DirektAudioKernmodusAbnahme(
            ok,
            ok
                ? "FB2-Audio-Kernmodus-Abnahme bestanden."
                : $"FB2-Audio-Kernmodus-Abnahme gesperrt: {blockierend!.ModusName}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Count} Kernmodus-Pfade bestanden. Geprüft werden Paket, Auto-OK-Rückweg, RX-nach-TX und Mindestqualität.",
            blockierend?.NaechsteAktion ?? "Kernmodi 2-FSK, 4-FSK, 8-FSK und 16-MFSK für beaufsichtigten Audio-Praxistest verwenden.",
            punkte);
    }

    /// <summary>
    /// Prueft denselben bestehenden Direkt-Audiolauf fuer die aktuellen
    /// FB2-Kernmodi und bildet den anschliessenden Hin- und Rueckweg im Mesh ab.
    /// </summary>
    public static Fb2KernmodusAutomatikMatrix PruefeKernmodusAutomatikMatrix(
        string stationA, string stationB, ushort startSequenznummer,
        DateTimeOffset? meshZeitpunkt = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000,
        IReadOnlyList<Fb2UebertragungsModus>? pruefModi = null)
    {
        // One lab instance is shared by the direct runs and the mesh round trips of every mode.
        var laborwerte = labor ?? new Fb2LaborUebertragung();
        // A single timestamp, by default the current UTC time, is shared by all mesh runs of this
        // matrix.
        var zeitpunkt = meshZeitpunkt ?? DateTimeOffset.UtcNow;
        var nextSequenznummer = startSequenznummer;
        // The list collects one point per tested mode.
        var punkte = new List<Fb2KernmodusAutomatikMatrixPunkt>();
        // A null or empty list falls back to the core modes. The points then follow the order of
        // whichever list is used.
        var modusliste = pruefModi is { Count: > 0 }
            ? pruefModi
            : LauffaehigeKernAudioModi;

        foreach (var modus in modusliste)
        {
            var definition = Fb2ModusKatalog.Hole(modus);
            // Each mode takes the next sequence number, as in the core-mode audio check, and its
            // own message text.
            var lauf = FuehreAutomatischenZweiInstanzenQsoAus(
                stationA, stationB, modus, nextSequenznummer++,
                $"FB2-Kernmodus-Matrix {definition.Kurzname}: Direktlauf, Auto-OK und Mesh-Hin-/Rückweg.",
                null, laborwerte, abtastrate);
            // The direct part counts as complete only if the strict end-to-end evaluation passes.
            var endeZuEnde = BewerteEndeZuEndeAutomatik(lauf);
            // The mesh round trip uses the same mode and lab instance, with a message containing
            // umlauts and ß, so that multi-byte UTF-8 text takes the mesh path.
            var mesh = Fb2MeshAudioTransport.FuehreDreiStationenRundlaufAus(
                modus, zeitpunkt,
                $"FB2-Kernmodus-Matrix {definition.Kurzname}: Mesh-Hinweg und Rückweg mit äöüß.",
                laborwerte, abtastrate);
            // The automatic OK must be ready at Station B and decoded as an Ack without an
            // automation lock.
            var autoOkFreigegeben = lauf.StationBAutoOk?.RueckwegBereit == true &&
                                    lauf.RueckmeldeInhalt?.Art == Fb2MvpRueckmeldungArt.Ack &&
                                    lauf.RueckmeldeInhalt.AutomatikGesperrt == false;
            // A mode that passes the direct run, the automatic OK and the mesh round trip is still
            // blocked if it is missing from the mesh automation's mode list.
            var gemischtBestanden = endeZuEnde.IstVollstaendig && autoOkFreigegeben && mesh.Erfolgreich &&
                                    Fb2MeshAutomatik.AutomatikModi.Contains(modus);

            // The three partial results are stored separately, so a blocked point shows which part
            // failed.
            punkte.Add(new Fb2KernmodusAutomatikMatrixPunkt(
                modus,
                definition.Kurzname,
                gemischtBestanden ? "OK" : "Sperre",
                endeZuEnde.IstVollstaendig,
                autoOkFreigegeben,
                mesh.Erfolgreich,
                gemischtBestanden
                    ? $"{definition.Kurzname}: Direkt-QSO, Auto-OK und Mesh-Hin-/Rückweg nutzen denselben lauffähigen Kernmoduspfad."
                    : $"{definition.Kurzname}: Direkt {endeZuEnde.Status}, Auto-OK {(autoOkFreigegeben ? "OK" : "Sperre")}, Mesh {mesh.Status}.",
                gemischtBestanden
                    ? "Kernmodus für Direkt-QSO, Auto-OK und Mesh freigeben."
                    : "Direktpfad, Auto-OK und Mesh-Rundlauf für diesen Modus gemeinsam prüfen."));
        }

        // If pruefModi has entries, the matrix can only pass when every listed mode passes.
        var blockierend = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var ok = blockierend is null;
        return new Fb2KernmodusAutomatikMatrix(
            ok,
            ok
                ? "FB2-Kernmodus-Automatikmatrix bestanden."
                : $"FB2-Kernmodus-Automatikmatrix gesperrt: {blockierend!.ModusName}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Count} Kernmodi sind für Direkt-QSO, Auto-OK und Mesh-Hin-/Rückweg gemeinsam lauffähig.",
            blockierend?.NaechsteAktion ?? "2-FSK robust bis 16-MFSK als einheitlichen Kernmoduspfad für FB2 verwenden.",
            punkte);
    }

    /// <summary>
    /// Runs one automatic direct QSO between two local station instances over the lab audio path:
    /// Station A checks the queued packet and its pre-TX gates and sends it as audio, Station B
    /// decodes it, queues the auto OK and sends it back, and Station A, back on RX after its own
    /// TX, decodes the reply and closes the QSO. The first blocked stage ends the run, so the
    /// later stages stay null.
    /// </summary>
    private static Fb2DirektAutomatikAudioQsoErgebnis FuehreAutomatischenZweiInstanzenQsoAus(
        string stationA,
        string stationB,
        Fb2UebertragungsModus modus,
        ushort sequenznummer,
        string nachricht,
        Fb2DirektAutomatikPraxisoptionen? optionen,
        Fb2LaborUebertragung? labor,
        int abtastrate,
        IReadOnlyCollection<Fb2UebertragungsModus>? unterstuetzteModi = null)
    {
        // Without options the run uses the record's defaults.
        optionen ??= new Fb2DirektAutomatikPraxisoptionen();
        // A missing lab instance is replaced with a fresh one here, so callers may pass null.
        labor ??= new Fb2LaborUebertragung();
        // The same supported set checks both Station A's order and Station B's answer order.
        var modi = unterstuetzteModi ?? UnterstuetzteAutomatikAudioModi;
        // Steps accumulate across the stages. Every early return passes the list so far, so a
        // stopped run still shows how far it got.
        var schritte = new List<string>();

        // Station A: the message goes into the queue as a packet frame and is taken from there.
        var paketRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modus,
            sequenznummer,
            stationA,
            stationB,
            Encoding.UTF8.GetBytes(nachricht ?? string.Empty));
        // Records the queue entry with the sequence number, recipient and mode name.
        schritte.Add($"Warteschlange Station A: Sequenz {paketRahmen.Kopf.Sequenznummer} an {paketRahmen.Kopf.Empfaenger}, {Fb2ModusKatalog.Hole(modus).AnzeigeName}.");
        // The order carries the label "FB2", the full frame text, a true flag and the supported
        // modes.
        var stationAAuftrag = Fb2DirektSendeauftragPruefung.Bewerte(
            new Fb2DirektSendeauftragLage("FB2", paketRahmen.RahmenText, true, modi));
        // Station A before TX: RX follows the audio input, one due order, no answer order and no
        // open QSO. The lab flow requires this to give the AuftragPruefen phase.
        var stationAAblaufVorTx = BewerteAblauf(optionen, optionen.AudioEingangAktiv, true, false, false);
        // Station A's send automation is asked whether it may start with a due order.
        var stationASendeautomatik = BewerteSendeautomatik(optionen, true);
        // The step concatenates all three statuses so that a block can be traced to the gate that
        // caused it.
        schritte.Add($"Station A vor TX: {stationAAuftrag.Status} {stationAAblaufVorTx.Status} {stationASendeautomatik.Status}");
        // All four gates must be open before any audio is produced, otherwise the run stops with
        // only Station A's stages filled.
        if (!stationAAuftrag.DarfVorTxPruefen
            || stationAAblaufVorTx.Phase != Fb2DirektAutomatikPhase.AuftragPruefen
            || !stationAAblaufVorTx.DarfAutomatischHandeln
            || !stationASendeautomatik.DarfStarten)
        {
            // The early result carries only Station A's stages, and the later stages stay null.
            return ErzeugePraxisErgebnis(
                false,
                "FB2-Automatiklauf gesperrt: Station A darf den Auftrag nicht senden.",
                $"{stationAAuftrag.Detail} {stationAAblaufVorTx.Detail} {stationASendeautomatik.Status}",
                paketRahmen, stationAAblaufVorTx, stationASendeautomatik, stationAAuftrag, schritte);
        }

        // Station A TX, Station B RX: the packet is rendered to audio, padded with silence and
        // searched again in its own mode.
        var senderQso = Fb2DirektQsoPruefung.BeginneAusgehendesQso(paketRahmen, DateTimeOffset.UtcNow);
        // Renders the planned frame to samples at the given rate.
        var sendung = labor.ErzeugeRahmenSendung(paketRahmen, abtastrate);
        // The samples are framed by silence, and the search is limited to the frame's own mode
        // with an expectation derived from the rendered sending. The decoder must find the frame
        // within the padded buffer.
        var suche = labor.SucheAudioSamples(
            BauePraxisAudioPuffer(sendung.Samples, abtastrate),
            [paketRahmen.Kopf.Modus],
            Fb2LaborUebertragung.ErzeugeRxErwartung(sendung),
            abtastrate);
        // The best search result is taken even if the search reports failure, and it is judged
        // just below.
        var empfang = suche.BestesErgebnis;
        // Station B starts with no QSO. Without a decoded frame, the search message becomes its
        // error evaluation.
        var stationBRx = empfang.Rahmen is null
            ? Fb2DirektQsoPruefung.BewerteFehler(Fb2DirektQsoPruefung.KeinQso(stationB), stationB, empfang.Meldung)
            : Fb2DirektQsoPruefung.BewerteRx(Fb2DirektQsoPruefung.KeinQso(stationB), empfang.Rahmen, stationB);
        // The outbound decode counts only if the search succeeded and the decoded frame text is
        // identical to the planned one.
        var hinwegDekodiert = suche.Erfolgreich && empfang.Rahmen?.RahmenText == paketRahmen.RahmenText;
        // Bundles the outbound leg, including the open QSO that Station A later matches the reply
        // against.
        var paketTransport = new Fb2DirektAudioTransportErgebnis(
            hinwegDekodiert,
            hinwegDekodiert ? "FB2-Audio-Hinweg dekodiert." : "FB2-Audio-Hinweg nicht dekodiert.",
            $"{Fb2ModusKatalog.Hole(modus).AnzeigeName}, {sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s; {suche.Meldung}",
            paketRahmen,
            sendung,
            suche,
            empfang,
            stationBRx,
            senderQso);
        // Records the mode, sample count, duration and search message of the outbound audio.
        schritte.Add($"Audio-TX Station A: {paketTransport.Detail}");

        // After its own TX Station A goes back to RX and waits for the answer to the open QSO.
        var rxNachTx = optionen.AudioEingangAktiv && optionen.RxNachTxWiederAktiv;
        // Evaluated right after TX, before Station B's result is checked. RX is active only if
        // both the audio input and the RX-after-TX option are set, with an open QSO and no due
        // order.
        var stationAAblaufNachTx = BewerteAblauf(optionen, rxNachTx, false, false, true);
        // Both evaluations are recorded before the gate below, so a stopped run still lists them.
        schritte.Add($"Station A nach TX: {stationAAblaufNachTx.Status}");
        schritte.Add($"RX Station B: {stationBRx.Status}");
        // Station B must have decoded exactly the planned frame, classified it as payload and
        // decided to prepare an answer.
        if (!hinwegDekodiert
            || stationBRx.Kategorie != Fb2DirektRxKategorie.Nutzdaten
            || !stationBRx.SollAntwortVorbereiten)
        {
            // Carries the outbound leg and Station A's post-TX flow, so the evaluations can still
            // grade those stages.
            return ErzeugePraxisErgebnis(
                false,
                "FB2-Automatiklauf unterbrochen: Station B hat das Paket nicht angenommen.",
                $"{paketTransport.Detail} {stationBRx.Detail}",
                paketRahmen, stationAAblaufVorTx, stationASendeautomatik, stationAAuftrag, schritte,
                paketTransport, stationAAblaufNachTx, stationBRx);
        }

        // Station B: the auto OK goes through its own queue and pre-TX gates.
        var stationBAutoOk = Fb2DirektAutoOkRueckweg.PruefeUndErzeuge(empfang.Rahmen!, stationB);
        // Station B has no due order of its own. Whether it has an answer order depends on the
        // return path being ready, and that should lead to the AntwortSenden phase.
        var stationBAblauf = BewerteAblauf(optionen, optionen.AudioEingangAktiv, false, stationBAutoOk.RueckwegBereit, false);
        // Station B's send automation counts a due order only when the automatic OK is ready.
        var stationBSendeautomatik = BewerteSendeautomatik(optionen, stationBAutoOk.RueckwegBereit);
        // The answer order is labelled "FB2-ACK". Without a return frame it gets empty text, and
        // the flag for return readiness is passed through.
        var stationBAntwortAuftrag = Fb2DirektSendeauftragPruefung.Bewerte(new Fb2DirektSendeauftragLage(
            "FB2-ACK",
            stationBAutoOk.RueckmeldeRahmen?.RahmenText ?? string.Empty,
            stationBAutoOk.RueckwegBereit,
            modi));
        // Records the automatic OK together with Station B's flow and send automation.
        schritte.Add($"Auto-OK Station B: {stationBAutoOk.Status} {stationBAblauf.Status} {stationBSendeautomatik.Status}");
        // Six gates must be open before Station B sends. The frame check also makes the later
        // null-forgiving use of RueckmeldeRahmen hold.
        if (!stationBAutoOk.RueckwegBereit
            || stationBAutoOk.RueckmeldeRahmen is null
            || !stationBAntwortAuftrag.DarfVorTxPruefen
            || stationBAblauf.Phase != Fb2DirektAutomatikPhase.AntwortSenden
            || !stationBAblauf.DarfAutomatischHandeln
            || !stationBSendeautomatik.DarfStarten)
        {
            // The result fills every stage up to Station B's answer order.
            return ErzeugePraxisErgebnis(
                false,
                "FB2-Automatiklauf unterbrochen: Station B sendet kein Auto-OK.",
                $"{stationBAutoOk.Detail} {stationBAntwortAuftrag.Status} {stationBAblauf.Detail} {stationBSendeautomatik.Status}",
                paketRahmen, stationAAblaufVorTx, stationASendeautomatik, stationAAuftrag, schritte,
                paketTransport, stationAAblaufNachTx, stationBRx, stationBAutoOk, stationBAblauf,
                stationBSendeautomatik, stationBAntwortAuftrag);
        }

        // Station B TX, Station A RX on the same audio path.
        var rueckmeldeRahmen = stationBAutoOk.RueckmeldeRahmen;
        var rueckmeldeSendung = labor.ErzeugeRahmenSendung(rueckmeldeRahmen, abtastrate);
        // The reply is padded and searched like the packet, limited to the reply frame's own mode.
        var rueckmeldeSuche = labor.SucheAudioSamples(
            BauePraxisAudioPuffer(rueckmeldeSendung.Samples, abtastrate),
            [rueckmeldeRahmen.Kopf.Modus],
            Fb2LaborUebertragung.ErzeugeRxErwartung(rueckmeldeSendung),
            abtastrate);
        // The best result is kept whatever the search reported and is judged below.
        var rueckmeldeEmpfang = rueckmeldeSuche.BestesErgebnis;
        // Records the sample count, duration and search message of Station B's reply audio.
        schritte.Add($"Audio-TX Station B: {rueckmeldeSendung.SampleAnzahl:N0} Samples, {rueckmeldeSendung.DauerSekunden:0.0} s; {rueckmeldeSuche.Meldung}");

        // Without RX after TX Station A cannot hear the answer.
        if (stationAAblaufNachTx.Phase != Fb2DirektAutomatikPhase.WartetAufAntwort
            || !stationAAblaufNachTx.DarfAutomatischHandeln)
        {
            // The reply audio and its search were already produced before this check, so a stopped
            // result still carries them.
            return ErzeugePraxisErgebnis(
                false,
                "FB2-Automatiklauf unterbrochen: RX nach TX ist bei Station A nicht aktiv.",
                stationAAblaufNachTx.Detail,
                paketRahmen, stationAAblaufVorTx, stationASendeautomatik, stationAAuftrag, schritte,
                paketTransport, stationAAblaufNachTx, stationBRx, stationBAutoOk, stationBAblauf,
                stationBSendeautomatik, stationBAntwortAuftrag, rueckmeldeSendung, rueckmeldeSuche,
                rueckmeldeEmpfang);
        }

        // Stays null when no frame was decoded or its content could not be read, and the run then
        // cannot succeed.
        Fb2MvpRueckmeldungInhalt? rueckmeldeInhalt = null;
        // The second out parameter of the decoder is discarded; only success and the parsed
        // content are used.
        if (rueckmeldeEmpfang.Rahmen is not null
            && Fb2MvpRueckmeldungRxPruefung.VersucheDekodierenRueckmeldung(rueckmeldeEmpfang.Rahmen, out var inhalt, out _))
        {
            rueckmeldeInhalt = inhalt;
        }

        // Station A judges the reply against its open QSO from the outbound leg. Without a frame,
        // the search message becomes the error evaluation.
        var stationARueckweg = rueckmeldeEmpfang.Rahmen is null
            ? Fb2DirektQsoPruefung.BewerteFehler(senderQso, stationA, rueckmeldeEmpfang.Meldung)
            : Fb2DirektQsoPruefung.BewerteRx(senderQso, rueckmeldeEmpfang.Rahmen, stationA);
        // The last step records Station A's return-path status.
        schritte.Add($"RX Station A: {stationARueckweg.Status}");
        // The run succeeds only if the reply is Ok, the QSO is completed and the reply content
        // exists without an automation lock.
        var erfolgreich = stationARueckweg.Kategorie == Fb2DirektRxKategorie.Ok
                          && stationARueckweg.Zustand.Abgeschlossen
                          && rueckmeldeInhalt is { AutomatikGesperrt: false };
        // This is the only path that fills every stage, including the reply content and Station
        // A's return path.
        return ErzeugePraxisErgebnis(
            erfolgreich,
            erfolgreich
                ? "FB2-Automatiklauf bestanden: Paket, Auto-OK und QSO-Abschluss über Audio."
                : "FB2-Automatiklauf unvollständig: Rückweg schließt das QSO nicht ab.",
            $"{stationA} → {stationB}, Sequenz {sequenznummer}, {Fb2ModusKatalog.Hole(modus).AnzeigeName}; {stationARueckweg.Detail}",
            paketRahmen, stationAAblaufVorTx, stationASendeautomatik, stationAAuftrag, schritte,
            paketTransport, stationAAblaufNachTx, stationBRx, stationBAutoOk, stationBAblauf,
            stationBSendeautomatik, stationBAntwortAuftrag, rueckmeldeSendung, rueckmeldeSuche,
            rueckmeldeEmpfang, rueckmeldeInhalt, stationARueckweg);
    }

    /// <summary>
    /// Pads the samples with leading and trailing silence: rate/5 samples before and rate/8 after,
    /// at least one each. At 48000 Hz that is 9600 and 6000 samples, which is 0.2 s and 0.125 s.
    /// </summary>
    private static double[] BauePraxisAudioPuffer(IReadOnlyList<double> samples, int abtastrate)
    {
        var stille = Math.Max(1, abtastrate / 5);
        var nachlauf = Math.Max(1, abtastrate / 8);
        return Enumerable.Repeat(0.0, stille).Concat(samples).Concat(Enumerable.Repeat(0.0, nachlauf)).ToArray();
    }


    /// <summary>
    /// Feeds the lab send situation to the real send automation checker.
    /// </summary>
    private static Fb2DirektSendeautomatikBewertung BewerteSendeautomatik(
        Fb2DirektAutomatikPraxisoptionen optionen,
        bool hatFaelligenAuftrag)
    {
        return Fb2DirektSendeautomatikPruefung.Bewerte(
            ErzeugeSendeautomatikLage(optionen, hatFaelligenAuftrag));
    }

    /// <summary>
    /// Running checks, start reloading, send engine, trial run and throttling are always reported
    /// as idle here. Only the options and the due-order flag vary.
    /// </summary>
    private static Fb2DirektSendeautomatikLage ErzeugeSendeautomatikLage(
        Fb2DirektAutomatikPraxisoptionen optionen,
        bool hatFaelligenAuftrag)
    {
        // The Fb1 listening window fields are filled from the options' FB listening window values.
        return new Fb2DirektSendeautomatikLage(
            HatFaelligenAuftrag: hatFaelligenAuftrag,
            PruefungLaeuft: false,
            StartNachladungLaeuft: false,
            SendemotorLaeuft: false,
            BetriebsProbelaufLaeuft: false,
            PttAktiv: optionen.PttAktiv,
            CatBeschaeftigt: optionen.CatBeschaeftigt,
            Gedrosselt: false,
            AudioAusgangVorhanden: optionen.AudioAusgangVorhanden,
            AudioEingangAktiv: optionen.AudioEingangAktiv,
            KanalFreiPruefungAktiv: optionen.KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv: optionen.FbHorchfensterAktiv,
            Fb1HorchfensterRestSekunden: optionen.FbHorchfensterRestSekunden,
            SendesicherheitOk: optionen.SendesicherheitOk,
            Sendesicherheitswarnung: optionen.Sendesicherheitswarnung);
    }

    /// <summary>
    /// One station's automatic flow for the given queue situation. Continuous RX follows the audio
    /// input; the send engine and PTT are idle apart from the PTT option.
    /// </summary>
    private static Fb2DirektAutomatikAblaufStatus BewerteAblauf(
        Fb2DirektAutomatikPraxisoptionen optionen,
        bool rxAktiv,
        bool hatFaelligenAuftrag,
        bool hatAntwortAuftrag,
        bool hatOffenesQso)
    {
        // Used three ways: Station A before TX with a due order, Station A after TX with an open
        // QSO, and Station B with an answer order. No timeout repeat is ever pending.
        return Fb2DirektAutomatikAblaufPruefung.Bewerte(new Fb2DirektAutomatikAblaufLage(
            AudioEingangAktiv: rxAktiv,
            DauerRxAktiv: rxAktiv,
            KanalFreiPruefungAktiv: optionen.KanalFreiPruefungAktiv,
            FbHorchfensterAktiv: optionen.FbHorchfensterAktiv,
            HatFaelligenAuftrag: hatFaelligenAuftrag,
            HatAntwortAuftrag: hatAntwortAuftrag,
            HatOffenesQso: hatOffenesQso,
            HatTimeoutFaelligeWiederholung: false,
            SendemotorLaeuft: false,
            PttAktiv: optionen.PttAktiv,
            CatBeschaeftigt: optionen.CatBeschaeftigt,
            AudioAusgangVorhanden: optionen.AudioAusgangVorhanden));
    }


    /// <summary>
    /// Every point factory maps true to "OK" and false to "Sperre", and replaces the next action
    /// with "Keine Aktion nötig." when the point passes. The callers' blocking searches and OK
    /// counts compare against exactly these strings.
    /// </summary>
    private static Fb2LiveSendepfadPunkt LivePunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2LiveSendepfadPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the two-station points, whose "Sperre" the MVP QSO check looks up by area.
    /// </summary>
    private static Fb2DirektZweiStationenPraxisAbnahmePunkt AbnahmePunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2DirektZweiStationenPraxisAbnahmePunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the mode automation points.
    /// </summary>
    private static Fb2LiveModusautomatikPunkt ModusautomatikPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2LiveModusautomatikPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the realpath points, which the MVP QSO check looks up by area text.
    /// </summary>
    private static Fb2AudioRealpfadPunkt RealpfadPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2AudioRealpfadPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the MVP QSO points.
    /// </summary>
    private static Fb2DirektMvpQsoPunkt MvpQsoPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2DirektMvpQsoPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the send-engine points.
    /// </summary>
    private static Fb2ProduktiverSendemotorPunkt ProduktivSendemotorPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2ProduktiverSendemotorPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the RX path points.
    /// </summary>
    private static Fb2ProduktiverRxPfadPunkt ProduktivRxPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2ProduktiverRxPfadPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Same mapping for the negotiation points.
    /// </summary>
    private static Fb2AushandlungNutzpaketPunkt AushandlungPunkt(string nummer, string bereich, bool ok, string nachweis, string naechsteAktion)
    {
        return new Fb2AushandlungNutzpaketPunkt(nummer, bereich, ok ? "OK" : "Sperre", nachweis, ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Null becomes empty. The value is trimmed, runs of spaces collapse to one, and the result is
    /// upper-cased invariantly, so "  dl1  abc " becomes "DL1 ABC". Only the space character is
    /// split on, so tabs stay as they are.
    /// </summary>
    private static string NormalisiereVergleichswert(string wert)
    {
        return string.Join(' ', (wert ?? string.Empty).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
    }

    /// <summary>
    /// Every stage after the first three is an optional parameter, so each early return names only
    /// the stages it reached and the rest default to null.
    /// </summary>
    private static Fb2DirektAutomatikAudioQsoErgebnis ErzeugePraxisErgebnis(
        bool erfolgreich,
        string status,
        string detail,
        Fb2Rahmen paketRahmen,
        Fb2DirektAutomatikAblaufStatus stationAAblauf,
        Fb2DirektSendeautomatikBewertung stationASendeautomatik,
        Fb2DirektSendeauftragBewertung stationAAuftrag,
        IReadOnlyList<string> schritte,
        Fb2DirektAudioTransportErgebnis? paketTransport = null,
        Fb2DirektAutomatikAblaufStatus? stationAAblaufNachTx = null,
        Fb2DirektRxBewertung? stationBRx = null,
        Fb2DirektAutoOkRueckwegEntscheidung? stationBAutoOk = null,
        Fb2DirektAutomatikAblaufStatus? stationBAblauf = null,
        Fb2DirektSendeautomatikBewertung? stationBSendeautomatik = null,
        Fb2DirektSendeauftragBewertung? stationBAntwortAuftrag = null,
        Fb2LaborSendung? rueckmeldeSendung = null,
        Fb2AudioSuchErgebnis? rueckmeldeSuche = null,
        Fb2AudioEmpfangsErgebnis? rueckmeldeEmpfang = null,
        Fb2MvpRueckmeldungInhalt? rueckmeldeInhalt = null,
        Fb2DirektRxBewertung? stationARueckweg = null)
    {
        // The steps list is copied with ToArray, so the result keeps the steps as they were at
        // this point.
        return new Fb2DirektAutomatikAudioQsoErgebnis(
            erfolgreich,
            status,
            detail,
            paketRahmen,
            stationAAblauf,
            stationASendeautomatik,
            stationAAuftrag,
            paketTransport,
            stationAAblaufNachTx,
            stationBRx,
            stationBAutoOk,
            stationBAblauf,
            stationBSendeautomatik,
            stationBAntwortAuftrag,
            rueckmeldeSendung,
            rueckmeldeSuche,
            rueckmeldeEmpfang,
            rueckmeldeInhalt,
            stationARueckweg,
            schritte.ToArray());
    }
}
