/*
 * Runs the mesh outbox: it retries unconfirmed mesh packets, marks them failed, and prepares ACK
 * frames and FB2L link beacons for the send queue. PruefeMeshAusgangskorbWiederholungen drives the
 * retries. Each due entry passes, in order, a TTL check, an FB2 error-reply check, an attempt
 * limit and an active-queue check. Only then does one of two planners build a retry frame and
 * insert it at the front of Sendewarteschlange. The methods share _meshAusgangskorbEintraege,
 * Sendewarteschlange, the _sequenz counter and the Fb2MeshLive status texts. Changed outbox state
 * is saved through SpeichereMeshAusgangskorbSicher; otherwise only the display is refreshed.
 */
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Speicher;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Looks for the first outbox entry whose PaketId equals the reply's OriginalPaketId, ignoring
    /// case. It replaces that entry with a failed copy, saves, and recomputes the FB2 live status.
    /// The current entry status is not checked, so a matching entry is overwritten whatever state
    /// it had. If no entry matches, nothing is saved or refreshed.
    /// </summary>
    private void MarkiereMeshAusgangskorbFehlgeschlagen(MeshFehlerNutzlast fehlerAntwort)
    {
        for (var index = 0; index < _meshAusgangskorbEintraege.Count; index++)
        {
            var eintrag = _meshAusgangskorbEintraege[index];
            if (!eintrag.PaketId.Equals(fehlerAntwort.OriginalPaketId, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var jetzt = DateTimeOffset.UtcNow;
            // Entries are records, so the slot in the list is replaced with a modified copy; the
            // message joins error code, reporting callsign and reply text.
            _meshAusgangskorbEintraege[index] = eintrag with
            {
                Status = "fehlgeschlagen",
                AktualisiertAm = jetzt,
                LetzteMeldung = $"{fehlerAntwort.FehlerCode} von {fehlerAntwort.MelderRufzeichen}: {fehlerAntwort.Meldung}"
            };
            SpeichereMeshAusgangskorbSicher($"Mesh-Ausgangskorb aktualisiert: {fehlerAntwort.OriginalPaketId} fehlgeschlagen.");
            AktualisiereFb2MeshLiveStatusAusAusgangskorb();
            // Returning here means only the first matching entry is marked, even if the same
            // PaketId appears twice.
            return;
        }
    }

    /// <summary>
    /// Builds fresh links, the operating profile and link measurements, then plans a primary and a
    /// fallback route to the entry's target. If there is no primary route, this method writes the
    /// "no route" live texts itself and returns null, so callers skip their own status update.
    /// Otherwise the entry, time, retry interval, plan, all stored field evidence, own callsign and
    /// the automation release are bundled and assessed.
    /// </summary>
    private Fb2MeshLiveAusgangskorbBewertung? BewerteFb2MeshAusgangskorbLive(MeshAusgangskorbEintrag eintrag, DateTimeOffset jetzt)
    {
        var links = ErzeugeMeshLinks(jetzt);
        var profil = ErmittleFb2Betriebsprofil();
        var messungen = ErzeugeFb2LinkMessungen(links, jetzt, profil);
        var plan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(EigenesRufzeichen, eintrag.ZielRufzeichen, links, messungen, jetzt, MeshMaximaleHopsAktuell, MeshLinkMaximalesAlter, profil, Fb2MeshAutomatik.MaximalerAutomatikModus);
        // Only Primaer is tested, so a plan that holds just an Ersatz route still counts as "no
        // route" here.
        if (plan.Primaer is null)
        {
            Fb2MeshLiveStatus = $"FB2-Mesh-Live: keine Route nach {eintrag.ZielRufzeichen}.";
            Fb2MeshLiveDetail = $"{plan.Meldung} Paket {eintrag.PaketId} bleibt im Ausgangskorb und wird später erneut geprüft. {ErzeugeFb2NachbarFeldnachweisKurztext(eintrag.LetzterNaechsterHop)}";
            return null;
        }

        var lage = new Fb2MeshLiveAusgangskorbLage(
            eintrag,
            jetzt,
            MeshAusgangskorbWiederholIntervall,
            plan,
            _fb2FeldnachweisSpeicher.LadeAlle(),
            EigenesRufzeichen,
            Fb2MeshAutomatikFreigabeAktiv);

        return Fb2MeshLiveAusgangskorbPruefung.Bewerte(lage);
    }

    /// <summary>
    /// Shows the live status of one open FB2 entry, the one with the earliest NaechsterVersuchAb.
    /// Example: open entries due at 10:05 and 10:02 lead to the 10:02 entry being assessed.
    /// </summary>
    private void AktualisiereFb2MeshLiveStatusAusAusgangskorb()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var offenerFb2 = _meshAusgangskorbEintraege
            .Where(eintrag => eintrag.IstFb2Mesh && MeshAusgangskorbRegeln.IstOffen(eintrag))
            .OrderBy(eintrag => eintrag.NaechsterVersuchAb)
            .FirstOrDefault();

        if (offenerFb2 is null)
        {
            // No FB2 entry is open here, so the total count of FB2 entries only chooses between
            // the introductory hint (zero) and a count of finished or failed jobs.
            var beendetFb2 = _meshAusgangskorbEintraege.Count(eintrag => eintrag.IstFb2Mesh);
            Fb2MeshLiveStatus = "FB2-Mesh-Live: kein offener FB2-Mesh-Auftrag.";
            var feldnachweisKurztext = ErzeugeFb2NachbarFeldnachweisKurztext(null);
            Fb2MeshLiveDetail = beendetFb2 == 0
                ? "Sobald ein FB2-Mesh-Nutzdatenauftrag gesendet wird, prüft FunkBrücke Rückweg-ACK, Timeout, Ersatzroute und Fehlerantwort. " + feldnachweisKurztext
                : $"{beendetFb2} FB2-Mesh-Auftrag/aufträge im Ausgangskorb sind abgeschlossen oder fehlgeschlagen. {feldnachweisKurztext}";
            return;
        }

        var bewertung = BewerteFb2MeshAusgangskorbLive(offenerFb2, jetzt);
        // Null means BewerteFb2MeshAusgangskorbLive has already written the "no route" texts, so
        // they must not be overwritten.
        if (bewertung is null)
        {
            return;
        }

        Fb2MeshLiveStatus = bewertung.Status;
        // Prefers the hop recommended by the assessment and falls back to the hop last recorded on
        // the entry; this may still be null.
        var nextHop = bewertung.NaechsterHop?.NaechsterHop ?? offenerFb2.LetzterNaechsterHop;
        Fb2MeshLiveDetail = $"{bewertung.Bedienhinweis} {bewertung.Detail} {ErzeugeFb2NachbarFeldnachweisKurztext(nextHop)} Nächste Aktion: {bewertung.NaechsteAktion}";
    }

    /// <summary>
    /// Processes every due outbox entry once per call. Each entry gets at most one outcome, because
    /// every branch ends in continue. Afterwards the outbox is saved if any entry changed, or else
    /// only the display is refreshed.
    /// </summary>
    private void PruefeMeshAusgangskorbWiederholungen()
    {
        // An empty outbox returns before both saving and the display refresh.
        if (_meshAusgangskorbEintraege.Count == 0)
        {
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        // Collects whether any entry was rewritten; this decides between saving and a plain
        // display refresh at the end.
        var verändert = false;

        // Iterating over a copy lets the per-entry updates change the list while the loop runs.
        foreach (var eintrag in _meshAusgangskorbEintraege.ToArray())
        {
            if (!MeshAusgangskorbRegeln.IstFaellig(eintrag, jetzt))
            {
                continue;
            }

            // Only FB2 entries are assessed. The assessment runs before the TTL check, so the live
            // texts are updated even for an entry that then fails on TTL.
            var fb2Bewertung = eintrag.IstFb2Mesh
                ? BewerteFb2MeshAusgangskorbLive(eintrag, jetzt)
                : null;

            if (fb2Bewertung is not null)
            {
                Fb2MeshLiveStatus = fb2Bewertung.Status;
                var nextHop = fb2Bewertung.NaechsterHop?.NaechsterHop ?? eintrag.LetzterNaechsterHop;
                Fb2MeshLiveDetail = $"{fb2Bewertung.Bedienhinweis} {fb2Bewertung.Detail} {ErzeugeFb2NachbarFeldnachweisKurztext(nextHop)} Nächste Aktion: {fb2Bewertung.NaechsteAktion}";
            }

            // The order of checks decides the reported reason. Example: an entry at 3 of 3
            // attempts whose TTL has also expired is recorded as a TTL failure, not as the attempt
            // limit.
            if (MeshWeiterleitungCodec.IstAbgelaufen(eintrag.Weiterleitung, jetzt))
            {
                var fehlerhaft = eintrag with
                {
                    Status = "fehlgeschlagen",
                    AktualisiertAm = jetzt,
                    LetzteMeldung = "Zeit-TTL abgelaufen, keine weitere Wiederholung."
                };
                AktualisiereMeshAusgangskorbEintrag(fehlerhaft);
                MarkiereMeshDateiPaketStatus(eintrag.PaketId, "fehlgeschlagen", "Zeit-TTL abgelaufen, keine weitere Wiederholung.");
                MarkiereMeshNachrichtenStatus(eintrag.PaketId, $"Mesh fehlgeschlagen: TTL abgelaufen, ID {eintrag.PaketId}");
                FuegePaketMonitorHinzu("TX", "-", "Mesh-Ausgang", $"{eintrag.PaketId}: TTL abgelaufen.");
                verändert = true;
                continue;
            }

            // The comparison with true is needed because fb2Bewertung is null for non-FB2 entries
            // and when no primary route exists.
            if (fb2Bewertung?.FehlerantwortNoetig == true)
            {
                var fehlergrund = "FB2-Mesh-ACK-Timeout: Fehlerantwort nötig.";
                AktualisiereMeshAusgangskorbEintrag(eintrag with
                {
                    Status = "fehlgeschlagen",
                    AktualisiertAm = jetzt,
                    LetzteMeldung = fehlergrund
                });
                MarkiereMeshDateiPaketStatus(eintrag.PaketId, "fehlgeschlagen", fehlergrund);
                MarkiereMeshNachrichtenStatus(eintrag.PaketId, $"FB2-Mesh fehlgeschlagen: ACK-Timeout, ID {eintrag.PaketId}");
                FuegePaketMonitorHinzu("TX", "-", "FB2-Mesh-Ausgang", $"{eintrag.PaketId}: Fehlerantwort nötig.");
                Fb2MeshLiveStatus = "FB2-Mesh-Live: Fehlerantwort nötig.";
                // fb2Bewertung cannot be null here, because the branch condition required it to be
                // set.
                var nextHop = fb2Bewertung.NaechsterHop?.NaechsterHop ?? eintrag.LetzterNaechsterHop;
                Fb2MeshLiveDetail = $"{fb2Bewertung.Bedienhinweis} {fb2Bewertung.Detail} {ErzeugeFb2NachbarFeldnachweisKurztext(nextHop)} Der Auftrag wurde gestoppt und bleibt als Fehler im Ausgangskorb sichtbar.";
                verändert = true;
                continue;
            }

            // The attempt counter is raised only when a retry is queued. With a limit of 3, the
            // pass after the third queued retry fails the entry without sending again.
            if (eintrag.Sendeversuche >= eintrag.MaximaleSendeversuche)
            {
                var fehlergrund = $"Keine Mesh-Zustellbestätigung nach {eintrag.Sendeversuche} Versuch(en).";
                AktualisiereMeshAusgangskorbEintrag(eintrag with
                {
                    Status = "fehlgeschlagen",
                    AktualisiertAm = jetzt,
                    LetzteMeldung = fehlergrund
                });
                MarkiereMeshDateiPaketStatus(eintrag.PaketId, "fehlgeschlagen", fehlergrund);
                MarkiereMeshNachrichtenStatus(eintrag.PaketId, $"Mesh fehlgeschlagen: keine Zustellbestätigung nach {eintrag.Sendeversuche} Versuch(en), ID {eintrag.PaketId}");
                FuegePaketMonitorHinzu("TX", "-", "Mesh-Ausgang", $"{eintrag.PaketId}: maximale Wiederholungen erreicht.");
                verändert = true;
                continue;
            }

            // Avoids queueing a second copy while a job for this packet is still active. The next
            // attempt moves 30 s ahead and no attempt is counted.
            if (IstMeshPaketBereitsInAktiverWarteschlange(eintrag.PaketId))
            {
                AktualisiereMeshAusgangskorbEintrag(eintrag with
                {
                    NaechsterVersuchAb = jetzt + TimeSpan.FromSeconds(30),
                    AktualisiertAm = jetzt,
                    LetzteMeldung = "Paket liegt bereits aktiv in der TX-Warteschlange."
                });
                verändert = true;
                continue;
            }

            // Both planners return true on every path, so reaching this point always marks the
            // outbox as changed; the |= keeps an earlier true.
            verändert |= eintrag.IstFb2Mesh
                ? PlaneFb2MeshAusgangskorbWiederholung(eintrag, jetzt, fb2Bewertung)
                : PlaneMeshAusgangskorbWiederholung(eintrag, jetzt);
        }

        if (verändert)
        {
            SpeichereMeshAusgangskorbSicher("Mesh-Ausgangskorb geprüft und gespeichert.");
        }
        else
        {
            AktualisiereMeshAusgangskorbAnzeige();
        }
    }

    /// <summary>
    /// Builds and queues one FB2 retry frame. When the live assessment reports a fallback route as
    /// ready, its hop is used, otherwise plan.Ersatz. If no fallback is ready, the assessment's hop
    /// is used, otherwise plan.Primaer. A missing assessment therefore falls back to the freshly
    /// planned primary route.
    /// </summary>
    private bool PlaneFb2MeshAusgangskorbWiederholung(MeshAusgangskorbEintrag eintrag, DateTimeOffset jetzt, Fb2MeshLiveAusgangskorbBewertung? liveBewertung)
    {
        var links = ErzeugeMeshLinks(jetzt);
        var profil = ErmittleFb2Betriebsprofil();
        var messungen = ErzeugeFb2LinkMessungen(links, jetzt, profil);
        var plan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(EigenesRufzeichen, eintrag.ZielRufzeichen, links, messungen, jetzt, MeshMaximaleHopsAktuell, MeshLinkMaximalesAlter, profil, Fb2MeshAutomatik.MaximalerAutomatikModus);
        var hop = liveBewertung?.ErsatzrouteBereit == true
            ? liveBewertung.NaechsterHop ?? plan.Ersatz
            : liveBewertung?.NaechsterHop ?? plan.Primaer;

        // Without a hop the entry is rescheduled one minute later without counting an attempt.
        // Returning true still makes the caller save the outbox.
        if (hop is null)
        {
            AktualisiereMeshAusgangskorbEintrag(eintrag with
            {
                NaechsterVersuchAb = jetzt + TimeSpan.FromMinutes(1),
                AktualisiertAm = jetzt,
                LetzteMeldung = $"FB2-Mesh-Live: keine Route nach {eintrag.ZielRufzeichen}; Wiederholung später."
            });
            Fb2MeshLiveStatus = $"FB2-Mesh-Live: keine Route nach {eintrag.ZielRufzeichen}.";
            Fb2MeshLiveDetail = $"{plan.Meldung} Paket {eintrag.PaketId} wird in einer Minute erneut geprüft.";
            FuegeDiagnoseHinzu("FB2-Mesh-Ausgang", "Wartet", $"{eintrag.PaketId}: keine Route nach {eintrag.ZielRufzeichen}.");
            return true;
        }

        // A denied release also defers by one minute without counting an attempt; the collected
        // detail becomes the live detail and the entry message.
        if (!PruefeFb2MeshRetryFreigabe(hop, out var retryDetail))
        {
            AktualisiereMeshAusgangskorbEintrag(eintrag with
            {
                NaechsterVersuchAb = jetzt + TimeSpan.FromMinutes(1),
                AktualisiertAm = jetzt,
                LetzteMeldung = $"FB2-Mesh-Retry verschoben: {retryDetail}"
            });
            Fb2MeshLiveStatus = "FB2-Mesh-Live: Retry wartet auf Freigabe.";
            Fb2MeshLiveDetail = retryDetail;
            FuegeDiagnoseHinzu("FB2-Mesh-Ausgang", "Wartet", $"{eintrag.PaketId}: {retryDetail}");
            return true;
        }

        // The retry restarts the path at this station with the full current hop budget and is
        // normalized at the current time.
        var retryNutzlast = MeshWeiterleitungCodec.Normalisiere(
            eintrag.Weiterleitung with
            {
                Pfad = [EigenesRufzeichen],
                RestHops = MeshMaximaleHopsAktuell,
            },
            jetzt);

        // _sequenz is shared with ErzeugeMeshPaket. The clamp keeps the cast in ushort range, so a
        // counter of 70000 yields 65535 instead of wrapping.
        _sequenz++;
        var sequenz = (ushort)Math.Clamp(_sequenz, 0, 65535);
        var rohNutzlast = MeshWeiterleitungCodec.Kodiere(retryNutzlast);
        // The encoded forwarding text is sent as UTF-8 bytes in a packet frame addressed to the
        // chosen next hop, using that hop's mode.
        var rahmen = Fb2RahmenCodec.Kodiere(Fb2RahmenArt.Paket, hop.Modus, sequenz, EigenesRufzeichen, hop.NaechsterHop, Encoding.UTF8.GetBytes(rohNutzlast));
        var ersatzText = liveBewertung?.ErsatzrouteBereit == true ? " über Ersatzroute" : string.Empty;
        // Insert at index 0 puts the retry ahead of waiting jobs. Its content carries the PaketId
        // and its status contains "bereit", so the next pass's active-queue check finds it and
        // postpones rather than duplicating.
        Sendewarteschlange.Insert(0, new SendeAuftrag("FB2-MESH-RETRY", hop.NaechsterHop, $"{eintrag.ZielRufzeichen} via {hop.NaechsterHop} · {hop.ModusName} · ID {eintrag.PaketId}", "bereit zur FB2-Mesh-Wiederholung" + ersatzText, rahmen.RahmenText, true, sequenz));
        LetzterPaketRahmen = rahmen.RahmenText;

        // The attempt is counted only here, after the frame is queued; the next try waits one full
        // MeshAusgangskorbWiederholIntervall.
        var versuch = eintrag.Sendeversuche + 1;
        AktualisiereMeshAusgangskorbEintrag(eintrag with
        {
            LetzterNaechsterHop = hop.NaechsterHop,
            Sendeversuche = versuch,
            NaechsterVersuchAb = jetzt + MeshAusgangskorbWiederholIntervall,
            AktualisiertAm = jetzt,
            LetzteMeldung = $"FB2-Mesh-Wiederholung {versuch}/{eintrag.MaximaleSendeversuche} via {hop.NaechsterHop}, {hop.ModusName} vorbereitet."
        });
        Fb2MeshLiveStatus = $"FB2-Mesh-Live: Retry via {hop.NaechsterHop} vorbereitet.";
        Fb2MeshLiveDetail = $"{hop.Meldung} {retryDetail} {ErzeugeFb2NachbarFeldnachweisKurztext(hop.NaechsterHop)}";
        MeshAusgangskorbStatus = $"FB2-Mesh-Wiederholung vorbereitet: {eintrag.PaketId} via {hop.NaechsterHop}.";
        FuegePaketMonitorHinzu("TX", sequenz.ToString(), "FB2-MESH-RETRY", MeshAusgangskorbStatus);
        FuegeDiagnoseHinzu("FB2-Mesh-Ausgang", "Retry", MeshAusgangskorbStatus);
        // The send engine is started after the queue and entry are updated, so it sees the new
        // job.
        StarteSendemotor();
        return true;
    }

    /// <summary>
    /// Wraps the hop in a synthetic "forwarding ready" decision, so retries pass the same
    /// field-evidence and release checks as forwarded packets. The result is the release's
    /// DarfInAusgangskorb. The detail text is filled in either case and is also shown after an
    /// allowed retry.
    /// </summary>
    private bool PruefeFb2MeshRetryFreigabe(Fb2HopEmpfehlung hop, out string detail)
    {
        var entscheidung = new Fb2MeshWeiterleitungsBewertung(
            Fb2MeshWeiterleitungsEntscheid.WeiterleitungBereit,
            IstMeshKandidat: true,
            Freigegeben: true,
            hop.NaechsterHop,
            Status: $"FB2-Mesh-Retry vorbereitet: via {hop.NaechsterHop}.",
            Detail: hop.Meldung,
            NaechsteAktion: "Feldnachweis, Bedienfreigabe, Kanalprüfung, Horchfenster und Sendesicherheit prüfen.");

        var feldnachweisKopplung = Fb2MeshFeldnachweisPruefung.Bewerte(_fb2FeldnachweisSpeicher.LadeAlle(), EigenesRufzeichen, entscheidung);
        // The safety detail is appended only when sending is judged unsafe; otherwise it adds
        // nothing.
        var sendeSicher = PruefeSendesicherheit(out var sicherheitDetail);
        var freigabe = Fb2MeshFreigabePruefung.Bewerte(new Fb2MeshFreigabeLage(
            entscheidung,
            feldnachweisKopplung.FeldnachweisVorhanden,
            Fb2MeshAutomatikFreigabeAktiv,
            KanalFreiPruefungAktiv,
            Fb1HorchfensterAktiv,
            sendeSicher,
            PttAktiv,
            _sendemotorLaeuftIntern || SendemotorLaeuft));
        // The send engine counts as running if either the internal flag or the public property
        // says so.
        var sicherheitDetailText = sendeSicher ? string.Empty : $" Sendesicherheit: {sicherheitDetail}.";

        detail = $"{feldnachweisKopplung.Status} {feldnachweisKopplung.Detail} {ErzeugeFb2NachbarFeldnachweisKurztext(hop.NaechsterHop)} {freigabe.Status} {freigabe.Detail}{sicherheitDetailText} Nächste Aktion: {freigabe.NaechsteAktion}";
        return freigabe.DarfInAusgangskorb;
    }


    /// <summary>
    /// Plans a classic mesh retry. It uses one route from MeshRoutenRechner, with no mode planning
    /// and no release check. A missing route defers the entry by one minute without counting an
    /// attempt.
    /// </summary>
    private bool PlaneMeshAusgangskorbWiederholung(MeshAusgangskorbEintrag eintrag, DateTimeOffset jetzt)
    {
        var links = ErzeugeMeshLinks(jetzt);
        var route = MeshRoutenRechner.BerechneRoute(EigenesRufzeichen, eintrag.ZielRufzeichen, links, jetzt);
        if (route is null)
        {
            AktualisiereMeshAusgangskorbEintrag(eintrag with
            {
                NaechsterVersuchAb = jetzt + TimeSpan.FromMinutes(1),
                AktualisiertAm = jetzt,
                LetzteMeldung = $"Keine Route nach {eintrag.ZielRufzeichen}; Wiederholung später."
            });
            FuegeDiagnoseHinzu("Mesh-Ausgang", "Wartet", $"{eintrag.PaketId}: keine Route nach {eintrag.ZielRufzeichen}.");
            return true;
        }

        // As in the FB2 path, the path restarts at this station with the full hop budget.
        // ErzeugeMeshPaket normalizes again with its own timestamp.
        var retryNutzlast = MeshWeiterleitungCodec.Normalisiere(
            eintrag.Weiterleitung with
            {
                Pfad = [EigenesRufzeichen],
                RestHops = MeshMaximaleHopsAktuell,
            },
            jetzt);
        var paket = ErzeugeMeshPaket(route.NaechsterHop, retryNutzlast);
        var kodiert = FunkbrueckePaketCodec.Kodiere(paket);
        // The status "bereit zur Mesh-Wiederholung" contains the keywords that
        // IstMeshPaketBereitsInAktiverWarteschlange looks for, so this job blocks duplicates until
        // its status changes.
        Sendewarteschlange.Insert(0, new SendeAuftrag("Mesh-Retry", route.NaechsterHop, $"{eintrag.ZielRufzeichen} via {route.NaechsterHop} · ID {eintrag.PaketId}", "bereit zur Mesh-Wiederholung", kodiert.RahmenText, true, paket.Sequenznummer));
        LetzterPaketRahmen = kodiert.RahmenText;

        var versuch = eintrag.Sendeversuche + 1;
        AktualisiereMeshAusgangskorbEintrag(eintrag with
        {
            LetzterNaechsterHop = route.NaechsterHop,
            Sendeversuche = versuch,
            NaechsterVersuchAb = jetzt + MeshAusgangskorbWiederholIntervall,
            AktualisiertAm = jetzt,
            LetzteMeldung = $"Wiederholung {versuch}/{eintrag.MaximaleSendeversuche} via {route.NaechsterHop} vorbereitet."
        });
        MeshAusgangskorbStatus = $"Mesh-Wiederholung vorbereitet: {eintrag.PaketId} via {route.NaechsterHop}.";
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "Mesh-Retry", MeshAusgangskorbStatus);
        FuegeDiagnoseHinzu("Mesh-Ausgang", "Retry", MeshAusgangskorbStatus);
        StarteSendemotor();
        return true;
    }

    /// <summary>
    /// A job counts as active when its content contains the PaketId and its status contains any of
    /// the listed keywords, ignoring case in both. Jobs with other statuses do not block a retry.
    /// </summary>
    private bool IstMeshPaketBereitsInAktiverWarteschlange(string paketId)
    {
        return Sendewarteschlange.Any(auftrag => auftrag.Inhalt.Contains(paketId, StringComparison.OrdinalIgnoreCase)
            && (auftrag.Status.Contains("bereit", StringComparison.OrdinalIgnoreCase)
                || auftrag.Status.Contains("sendet", StringComparison.OrdinalIgnoreCase)
                || auftrag.Status.Contains("wartet auf ACK", StringComparison.OrdinalIgnoreCase)
                || auftrag.Status.Contains("freien Kanal", StringComparison.OrdinalIgnoreCase)
                || auftrag.Status.Contains("Wiederholung", StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// Updates only the first TX message whose status text contains the PaketId and reports whether
    /// one was found. Every status written in this file repeats the ID, so later calls still find
    /// the same row.
    /// </summary>
    private bool MarkiereMeshNachrichtenStatus(string paketId, string status)
    {
        for (var index = 0; index < Nachrichten.Count; index++)
        {
            var zeile = Nachrichten[index];
            if (zeile.Richtung.Equals("TX", StringComparison.OrdinalIgnoreCase) && zeile.Status.Contains(paketId, StringComparison.OrdinalIgnoreCase))
            {
                Nachrichten[index] = zeile with { Status = status };
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Trims the text, turns blank input into "-", and cuts longer text to maximaleLaenge
    /// characters ending in "…". Example: "  Hallo Welt " with 6 becomes "Hallo…". maximaleLaenge
    /// must be at least 1, because 0 makes the range end negative.
    /// </summary>
    private static string KuerzeText(string text, int maximaleLaenge)
    {
        var normalisiert = string.IsNullOrWhiteSpace(text) ? "-" : text.Trim();
        return normalisiert.Length <= maximaleLaenge
            ? normalisiert
            : normalisiert[..(maximaleLaenge - 1)] + "…";
    }

    /// <summary>
    /// A pending NACK for the packet prevents an ACK. An ACK that is already queued is reused, and
    /// only LetztesAckRahmen is refreshed. The method returns true only when a new ACK is queued at
    /// the front.
    /// </summary>
    private bool BereiteAckFuerPaketVor(FunkbrueckePaket paket)
    {
        if (FindeAntwortAuftrag(paket, "NACK") is not null)
        {
            EmpfangsStatus = $"ACK für Sequenz {paket.Sequenznummer} nicht vorbereitet: NACK liegt bereits bereit.";
            PaketStatus = EmpfangsStatus;
            return false;
        }

        var vorhandenerAck = FindeAntwortAuftrag(paket, "ACK");
        if (vorhandenerAck is not null)
        {
            LetztesAckRahmen = vorhandenerAck.RahmenText;
            EmpfangsStatus = $"ACK für Sequenz {paket.Sequenznummer} liegt bereits in der Warteschlange.";
            PaketStatus = EmpfangsStatus;
            return false;
        }

        var ack = FunkbrueckePaketCodec.ErzeugeAck(paket, EigenesRufzeichen);
        var kodiert = FunkbrueckePaketCodec.Kodiere(ack);
        LetztesAckRahmen = kodiert.RahmenText;
        Sendewarteschlange.Insert(0, new SendeAuftrag("ACK", paket.Absender, $"ACK Sequenz {paket.Sequenznummer}", "bereit", kodiert.RahmenText, false, ack.Sequenznummer));
        // The checksum is shown as four uppercase hex digits.
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "ACK", $"ACK an {paket.Absender} vorbereitet, CRC {kodiert.Pruefsumme:X4}");
        return true;
    }

    /// <summary>
    /// Registers the packet ID with the duplicate memory at the current time and reports how many
    /// IDs it now holds.
    /// </summary>
    private void MerkeMeshPaket(MeshWeiterleitungNutzlast weiterleitung, string aktion)
    {
        _meshPaketMerker.RegistriereWennNeu(weiterleitung.PaketId, DateTimeOffset.UtcNow);
        MeshDuplikatStatus = $"Mesh-Duplikatschutz aktiv: {aktion}, {weiterleitung.PaketId}, {_meshPaketMerker.Anzahl} Paket-ID(s) gemerkt.";
    }

    /// <summary>
    /// Each call raises _sequenz, even if the packet is never queued. The payload is normalized to
    /// the current time, and the packet is built as a version 1 forwarding packet that requires an
    /// ACK. Priority defaults to Routine.
    /// </summary>
    private FunkbrueckePaket ErzeugeMeshPaket(string naechsterHop, MeshWeiterleitungNutzlast weiterleitung, PaketPrioritaet prioritaet = PaketPrioritaet.Routine)
    {
        _sequenz++;
        var jetzt = DateTimeOffset.UtcNow;
        weiterleitung = MeshWeiterleitungCodec.Normalisiere(weiterleitung, jetzt);
        var nutzlast = MeshWeiterleitungCodec.Kodiere(weiterleitung);
        return new FunkbrueckePaket(
            Version: 1,
            Typ: PaketTyp.Weiterleitung,
            Prioritaet: prioritaet,
            Sequenznummer: (ushort)Math.Clamp(_sequenz, 0, 65535),
            Absender: EigenesRufzeichen,
            Empfaenger: naechsterHop,
            ZeitstempelUnix: jetzt.ToUnixTimeSeconds(),
            AckErforderlich: true,
            Nutzlast: nutzlast);
    }

    /// <summary>
    /// Runs the automatic beacon timer. The channel status is refreshed first, even while
    /// automation is paused.
    /// </summary>
    private void PruefeAutomatischeMeshBake()
    {
        AktualisiereKanalFreiStatus();

        if (!MeshAutomatikAktiv)
        {
            MeshBakeStatus = "Automatische Mesh-Bake pausiert.";
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        if (jetzt < _naechsteMeshBake)
        {
            return;
        }

        // MinValue means nothing has been sent yet, so the 8 s gap is skipped. Example: a
        // transmission 5 s ago returns without moving _naechsteMeshBake, so the next call tries
        // again.
        if (_letzteTatsaechlicheSendung != DateTimeOffset.MinValue
            && jetzt - _letzteTatsaechlicheSendung < TimeSpan.FromSeconds(8))
        {
            return;
        }

        // The beacon is prepared only if none is queued, but the next beacon time is set in either
        // case.
        if (!HatMeshBakeInWarteschlange())
        {
            BereiteMeshStatusBakeVor(true);
        }

        SetzeNaechsteMeshBake(jetzt);
        // The send engine is started only when automatic mesh-only sending is allowed at this
        // moment; otherwise the beacon waits in the queue.
        if (KannAutomatischNurMeshSenden(jetzt))
        {
            StarteSendemotor();
        }
    }

    /// <summary>
    /// Prepares a single FB2L link beacon from fresh links and measurements; a beacon that is
    /// already queued is never added again.
    /// </summary>
    private void BereiteMeshStatusBakeVor(bool automatisch)
    {
        if (HatMeshBakeInWarteschlange())
        {
            MeshBakeStatus = "Mesh-Bake liegt bereits in der TX-Warteschlange.";
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        var profil = ErmittleFb2Betriebsprofil();
        var links = ErzeugeMeshLinks(jetzt);
        var messungen = ErzeugeFb2LinkMessungen(links, jetzt, profil);
        var bake = ErzeugeFb2LinkBake(jetzt, messungen, profil);
        // Raises the status sequence to at least the beacon's sequence number and never lowers it.
        _meshStatusSequenz = Math.Max(_meshStatusSequenz, bake.Sequenznummer);
        var rohBake = Fb2LinkBakeCodec.Kodiere(bake);
        LetzterPaketRahmen = rohBake;

        // Add places the beacon at the end of the queue, unlike retries and ACKs, which go to the
        // front. The beacon is sent without ACK in the beacon mode. Its content names the
        // profile's maximum mode.
        Sendewarteschlange.Add(new SendeAuftrag(
            "FB2L-Bake",
            BroadcastRufzeichen,
            $"Link-Bake {bake.Sequenznummer}: {bake.Nachbarn.Count} Nachbar(n), max {Fb2ModusKatalog.Hole(bake.ProfilMaximalModus).Kurzname}",
            "bereit zum Senden",
            rohBake,
            false,
            bake.Sequenznummer,
            Modus: Fb2ModusKatalog.Hole(Fb2NachbarModusAushandlung.BakeModus).AnzeigeName));
        MeshBakeStatus = automatisch
            ? $"Automatische FB2L-Bake vorbereitet: Sequenz {bake.Sequenznummer}, 2-FSK robust, ohne ACK, {bake.Nachbarn.Count} Nachbar(n)."
            : $"FB2L-Bake manuell vorbereitet: Sequenz {bake.Sequenznummer}, 2-FSK robust, ohne ACK, {bake.Nachbarn.Count} Nachbar(n).";
        FuegePaketMonitorHinzu("TX", bake.Sequenznummer.ToString(), "FB2L-Bake", MeshBakeStatus);
        FuegeDiagnoseHinzu("Mesh", "FB2L-Bake", MeshBakeStatus);
    }
}
