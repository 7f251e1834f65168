/*
 * Builds three FB2 MVP checklists, each from the record returned by the step before: a start
 * decision, then an audio/PTT check, then a muted audio output path. Each has a matching method
 * that turns it into a report section. Every stage fills a fixed, numbered array of points with
 * the statuses "OK", "Warnung" or "Sperre" and counts the points IstSperre flags as blocking. From
 * that count it derives an overall status, a ready flag, a summary, a one-line record and a next
 * action. Later stages find earlier points by their exact Bereich text, so those strings act as
 * keys between stages.
 */
namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// First stage. It gates on the coupling's start protocol and on the wording of its
    /// StartprotokollZusatz text, then picks a conservative first mode for the profile. Points 3 to
    /// 5 are always "OK", so only points 1 and 2 can block or warn.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung ErzeugeFolgebelegFb2MvpStartentscheidung(
        FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung kopplung,
        Fb2Betriebsprofil betriebsprofil)
    {
        var profil = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        // The requested mode is VierFsk for SsbSchmal and AchtFsk for every other profile.
        // BegrenzeModus gets both the profile and that request, and the catalog then resolves
        // whatever mode it returns.
        var mvpModus = Fb2ModusKatalog.Hole(Fb2BetriebsprofilKatalog.BegrenzeModus(
            betriebsprofil,
            betriebsprofil == Fb2Betriebsprofil.SsbSchmal ? Fb2UebertragungsModus.VierFsk : Fb2UebertragungsModus.AchtFsk));
        // This is a case-insensitive text check. The lab counts as carried only if "mitführen"
        // appears and none of the three exclusion phrases does. Example: "Laboranlage mitführen,
        // Rest zurückstellen" gives false because "zurückstellen" is present.
        var labor = kopplung.StartprotokollZusatz.Contains("mitführen", StringComparison.OrdinalIgnoreCase)
            && !kopplung.StartprotokollZusatz.Contains("zurückstellen", StringComparison.OrdinalIgnoreCase)
            && !kopplung.StartprotokollZusatz.Contains("nacharbeiten", StringComparison.OrdinalIgnoreCase)
            && !kopplung.StartprotokollZusatz.Contains("Keinen FB2-Laboranhang", StringComparison.OrdinalIgnoreCase);
        // The protocol counts only if the supplement is ready, FB1/Mesh start is not blocked and
        // the coupling's own status is not a block.
        var startprotokoll = kopplung.StartprotokollErgaenzungBereit
            && !kopplung.BlockiertFb1MeshStart
            && !IstSperre(kopplung.Status);
        // Both conditions are needed; a lab text alone never prepares the MVP without a ready
        // protocol.
        var mvpVorbereitet = startprotokoll && labor;

        // The point Bereich names "Sicherheitsgrenze" and "Rückfallpfad" are searched for verbatim
        // by ErzeugeFolgebelegFb2MvpAudioPttPruefung, so renaming them changes its result.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
                1,
                "Startprotokoll",
                startprotokoll ? "OK" : "Sperre",
                kopplung.Kurzfassung,
                "FB2-MVP darf erst vorbereitet werden, wenn der FB2-Hinweis im Startprotokoll bereit ist.",
                startprotokoll ? "Startprotokoll mit FB2-Hinweis als Grundlage übernehmen." : kopplung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
                2,
                "Laboranlage",
                labor ? "OK" : startprotokoll ? "Warnung" : "Sperre",
                kopplung.StartprotokollZusatz,
                "Für den ersten FB2-MVP-Test muss eine vollständige Laboranlage mitgeführt werden.",
                labor ? "Laboranlage als Startgrundlage für den späteren MVP-Test markieren." : "FB2-Laboranlage zuerst vervollständigen, zurückgestellte Punkte nacharbeiten und erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
                3,
                "Profil und Modus",
                "OK",
                $"{profil.AnzeigeName}, erster MVP-Modus {mvpModus.AnzeigeName}, geschätzte Breite {mvpModus.GeschaetzteBandbreiteHz} Hz.",
                $"Der erste MVP-Modus muss innerhalb der Profilgrenze {profil.MaximaleBandbreiteHz} Hz liegen.",
                "MVP-Test mit diesem konservativen Modus planen; schnellere Modi bleiben spätere Ausbaustufen."),
            new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
                4,
                "Sicherheitsgrenze",
                "OK",
                "Produktiver FB2-TX bleibt weiter gesperrt; dieser Schritt ist eine Startentscheidung, keine PTT-Freigabe.",
                "Vor echter Aussendung bleiben Kanalwächter, Vor-TX-Horchfenster, Audioausgabe, RX-Pfad und PTT-Freigabe getrennte Pflichtschritte.",
                "Als nächsten Entwicklungsschritt eine eigene FB2-Audio-/PTT-Freigabe für den MVP-Modus ergänzen."),
            new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidungspunkt(
                5,
                "Rückfallpfad",
                "OK",
                "FB1/Mesh bleibt der produktive Rückfallpfad und darf nicht durch einen unfertigen FB2-MVP-Test ersetzt werden.",
                "Bei jeder Unsicherheit oder Laborabweichung zurück auf FB1/Mesh.",
                "FB2-MVP später nur als bewusst gestarteten Einzeltest führen; normale Feldläufe bleiben FB1/Mesh.")
        };

        // Example trace: if the protocol is not ready, points 1 and 2 both read "Sperre", so two
        // points can be counted here. If the protocol is ready but the lab is not, point 2 reads
        // only "Warnung" and the count can stay zero.
        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // Any block wins. Without one, the status is "OK" only when the MVP is prepared; a missing
        // lab alone yields "Warnung".
        var status = blockierend > 0 ? "Sperre" : mvpVorbereitet ? "OK" : "Warnung";
        // The three summary texts follow the same cases as the status: blocked, waiting for the
        // lab, or prepared.
        var kurzfassung = !mvpVorbereitet
            ? blockierend > 0
                ? $"FB2-MVP-Startentscheidung: gesperrt, {blockierend} blockierende Punkt(e); Startprotokoll oder Laboranlage nicht bereit."
                : "FB2-MVP-Startentscheidung: wartet auf vollständige Laboranlage; produktiver FB2-TX bleibt gesperrt."
            : $"FB2-MVP-Startentscheidung: vorbereitet für {mvpModus.AnzeigeName} im Profil {profil.AnzeigeName}; produktiver FB2-TX bleibt gesperrt.";
        // The raw StartprotokollZusatz is appended unchanged as the basis, so the line's length
        // depends on that text.
        var entscheidungszeile = $"FB2-MVP-Startentscheidung · Status {status} · Profil {profil.AnzeigeName} · MVP-Modus {mvpModus.AnzeigeName} · Labor {(labor ? "mitgeführt" : "nicht bereit")} · Produktiver FB2-TX bleibt gesperrt · Grundlage: {kopplung.StartprotokollZusatz}";
        var naechsteAktion = mvpVorbereitet
            ? "Als nächsten Schritt FB2-MVP-Audio-/PTT-Freigabe ergänzen; bis dahin keine produktive FB2-Aussendung."
            : blockierend > 0
                ? "Startprotokoll und FB2-Laboranlage klären; danach FB2-MVP-Startentscheidung erneut erzeugen."
                : "FB2-Laboranlage vervollständigen und danach die MVP-Startentscheidung erneut prüfen.";

        // The third argument is the constant true, independent of the inputs. The point count is
        // always 5.
        return new FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung(
            status,
            mvpVorbereitet,
            true,
            profil.AnzeigeName,
            mvpModus.AnzeigeName,
            punkte.Length,
            blockierend,
            kurzfassung,
            entscheidungszeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpStartentscheidungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung entscheidung)
    {
        // Each point renders as a two-digit number, area, status, evidence and release text, e.g.
        // Nummer 3 becomes "03 Profil und Modus OK: …". The points are joined with " · ".
        var punkte = string.Join(" · ", entscheidung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Startentscheidung",
            entscheidung.Status,
            entscheidung.Kurzfassung,
            entscheidung.Entscheidungszeile + " · " + punkte,
            entscheidung.NaechsteAktion);
    }

    /// <summary>
    /// Second stage. It accepts the start decision only if it is prepared, not blocked and reports
    /// zero blocking points. It then checks that the safety and fallback points from stage one are
    /// still present and unblocked.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung ErzeugeFolgebelegFb2MvpAudioPttPruefung(
        FunkbrueckeBetaFolgebelegFb2MvpStartentscheidung entscheidung)
    {
        // All three conditions are required, so a decision with a non-blocking status but a stale
        // nonzero BlockierendePunkte still fails.
        var mvpStartentscheidungBereit = entscheidung.MvpTestVorbereitet
            && !IstSperre(entscheidung.Status)
            && entscheidung.BlockierendePunkte == 0;
        // This needs both the decision's ProduktiverFb2TxWeiterGesperrt flag and a point named
        // exactly "Sicherheitsgrenze" that is not blocked. If the point is missing, the result is
        // false.
        var sicherheitsgrenzeOk = entscheidung.ProduktiverFb2TxWeiterGesperrt
            && entscheidung.Punkte.Any(punkt => punkt.Bereich == "Sicherheitsgrenze" && !IstSperre(punkt.Status));
        // A missing or blocked "Rückfallpfad" point only downgrades point 5 to "Warnung"; it does
        // not block.
        var rueckfallOk = entscheidung.Punkte.Any(punkt => punkt.Bereich == "Rückfallpfad" && !IstSperre(punkt.Status));

        // Points 1 and 2 share the same condition, so an unready start decision produces two
        // blocking points at once.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
                1,
                "Startentscheidung",
                mvpStartentscheidungBereit ? "OK" : "Sperre",
                entscheidung.Kurzfassung,
                "Audio-/PTT-Prüfung darf erst vorbereitet werden, wenn die FB2-MVP-Startentscheidung bereit und blockierungsfrei ist.",
                mvpStartentscheidungBereit ? "Startentscheidung als Grundlage für die lokale Audio-/PTT-Prüfung übernehmen." : entscheidung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
                2,
                "Audioausgabe",
                mvpStartentscheidungBereit ? "OK" : "Sperre",
                $"MVP-Modus {entscheidung.MvpModus}; Audio wird nur als lokale Laborprüfung vorbereitet.",
                "Vor echter Aussendung braucht der MVP-Modus einen bewusst gestarteten lokalen Audiotest mit Pegelkontrolle.",
                mvpStartentscheidungBereit ? "Als nächsten Schritt lokalen FB2-MVP-Audioton ohne PTT erzeugen und per Loopback prüfen." : "MVP-Startentscheidung zuerst freigeben, danach Audioausgabe erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
                3,
                "PTT-Sperre",
                sicherheitsgrenzeOk ? "OK" : "Sperre",
                "Produktiver FB2-TX bleibt gesperrt; CAT-PTT wird durch diese Prüfung nicht ausgelöst.",
                "PTT darf für den MVP erst in einem späteren, bewusst bestätigten Einzeltest geöffnet werden.",
                sicherheitsgrenzeOk ? "PTT-Sperre im nächsten Laborlauf sichtbar mitführen." : "Sicherheitsgrenze aus der MVP-Startentscheidung wiederherstellen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
                4,
                "Einzeltestgrenze",
                "OK",
                "FB2-MVP bleibt ein manueller Einzeltest mit Vor-TX-Horchfenster, Not-Aus und Rückkehr zu FB1/Mesh.",
                "Keine Serien-, Mesh- oder automatische Wiederholungsaussendung über FB2.",
                "Einzeltest später separat bestätigen; normale Feldläufe bleiben FB1/Mesh."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefpunkt(
                5,
                "Rückfallpfad",
                rueckfallOk ? "OK" : "Warnung",
                "FB1/Mesh bleibt produktiver Rückfallpfad; FB2-MVP ersetzt keine Feldlauf-Nachweise.",
                "Bei jedem Audio-, PTT-, Kanal- oder RX-Zweifel zurück auf FB1/Mesh.",
                rueckfallOk ? "Rückfallpfad im Laborprotokoll sichtbar belassen." : "Rückfallpfad in der MVP-Startentscheidung nachtragen und erneut prüfen.")
        };

        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // With no blocks, only the fallback decides between "OK" and "Warnung".
        var status = blockierend > 0 ? "Sperre" : rueckfallOk ? "OK" : "Warnung";
        // Ready requires status "OK" plus the two gating flags. A missing fallback therefore keeps
        // this stage unready without blocking it.
        var bereit = status == "OK" && mvpStartentscheidungBereit && sicherheitsgrenzeOk;
        // The summary's non-blocking branch names the fallback path, because with zero blocks that
        // is the only condition that can still hold readiness back.
        var kurzfassung = bereit
            ? $"FB2-MVP-Audio-/PTT-Prüfung: bereit für lokale {entscheidung.MvpModus}-Audio-/Loopbackprüfung; produktiver FB2-TX bleibt gesperrt."
            : blockierend > 0
                ? $"FB2-MVP-Audio-/PTT-Prüfung: gesperrt, {blockierend} blockierende Punkt(e); Startentscheidung oder PTT-Sperre nicht bereit."
                : "FB2-MVP-Audio-/PTT-Prüfung: wartet auf bestätigten Rückfallpfad; produktiver FB2-TX bleibt gesperrt.";
        // This line is fixed apart from status and mode: audio local, PTT locked, manual single
        // test.
        var freigabezeile = $"FB2-MVP-Audio-/PTT-Prüfung · Status {status} · MVP-Modus {entscheidung.MvpModus} · Audio lokal · PTT gesperrt · Einzeltest nur manuell · Kein produktiver FB2-TX";
        var naechsteAktion = bereit
            ? "Als nächsten Schritt lokalen FB2-MVP-Audioton/Loopback ohne PTT ergänzen; echte PTT bleibt ein eigener Freigabeschritt."
            : blockierend > 0
                ? "FB2-MVP-Startentscheidung und PTT-Sicherheitsgrenze klären; danach Audio-/PTT-Prüfung erneut erzeugen."
                : "Rückfallpfad dokumentieren und danach die Audio-/PTT-Prüfung erneut bewerten.";

        // The third and fourth arguments are constants, not computed from the inputs. The point
        // count is always 5.
        return new FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung(
            status,
            bereit,
            true,
            true,
            entscheidung.MvpModus,
            punkte.Length,
            blockierend,
            kurzfassung,
            freigabezeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpAudioPttPruefungBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung pruefung)
    {
        // This uses the same rendering as the start-decision report, with zero-padded numbers and
        // " · " separators.
        var punkte = string.Join(" · ", pruefung.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Audio-/PTT-Prüfung",
            pruefung.Status,
            pruefung.Kurzfassung,
            pruefung.Freigabezeile + " · " + punkte,
            pruefung.NaechsteAktion);
    }

    /// <summary>
    /// Third stage. It describes a muted output path for the MVP mode. It requires a ready
    /// audio/PTT check, the test-audio release switched off, and PTT and the send-engine release
    /// both inactive. The fixed format and level limits are reported in the text.
    /// </summary>
    public static FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad ErzeugeFolgebelegFb2MvpAudioAusgabepfad(
        FunkbrueckeBetaFolgebelegFb2MvpAudioPttPruefung pruefung,
        string audioAusgangName,
        bool fb2TestaudioFreigegeben,
        bool pttAktiv,
        bool sendemotorEchtePttFreigegeben)
    {
        // These are the same three-way acceptance rules as in stage two: the ready flag, a
        // non-blocking status and zero blocking points.
        var audioPttPruefungBereit = pruefung.AudioPttPruefungBereit
            && !IstSperre(pruefung.Status)
            && pruefung.BlockierendePunkte == 0;
        // A null or blank name becomes the placeholder text; other names are trimmed for display.
        var ausgangname = string.IsNullOrWhiteSpace(audioAusgangName) ? "kein Audioausgang ausgewählt" : audioAusgangName.Trim();
        // This tests the untrimmed input, but IsNullOrWhiteSpace already treats whitespace-only
        // names as blank, so it agrees with the line above.
        var audioausgangBereit = !string.IsNullOrWhiteSpace(audioAusgangName);
        // The logic is inverted on purpose. "OK" here means the test audio is not released, so an
        // active release blocks the path.
        var audioOhneFreigabe = !fb2TestaudioFreigegeben;
        // This needs all three: PTT off, no real-PTT release in the send engine, and the audio/PTT
        // check still reporting productive TX as locked.
        var pttBleibtGesperrt = !pttAktiv
            && !sendemotorEchtePttFreigegeben
            && pruefung.ProduktiverFb2TxWeiterGesperrt;
        // The limits 0.7 peak and 0.35 RMS are literals. They also appear in the point 7 text, the
        // path line and the returned record, so a change must touch every occurrence.
        var grenzenOk = audioPttPruefungBereit && IstFb2MvpPegelgrenzeGueltig(0.7, 0.35);
        // This searches stage two's points for the exact name "Rückfallpfad", which is its point
        // 5.
        var rueckfallOk = pruefung.Punkte.Any(punkt => punkt.Bereich == "Rückfallpfad" && !IstSperre(punkt.Status));

        // Points 6 and 7 share one flag. Example: an unready audio/PTT check blocks points 1, 6
        // and 7, giving three blocking points.
        var punkte = new[]
        {
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                1,
                "Grundlage",
                audioPttPruefungBereit ? "OK" : "Sperre",
                pruefung.Kurzfassung,
                "Der Ausgabepfad wird erst nach bereiter Audio-/PTT-Prüfung vorbereitet.",
                audioPttPruefungBereit ? "Audio-Ausgabepfad als gesperrten MVP-Pfad führen." : pruefung.NaechsteAktion),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                2,
                "Audioausgang",
                audioausgangBereit ? "OK" : "Warnung",
                ausgangname,
                "Der Zielausgang wird nur benannt; es wird noch kein Sample abgespielt.",
                audioausgangBereit ? "Zielausgang beibehalten und Pegel erst im späteren Einzeltest prüfen." : "Audioausgang auswählen, bevor ein späterer Einzeltest geplant wird."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                3,
                "Ausgabesperre",
                audioOhneFreigabe ? "OK" : "Sperre",
                audioOhneFreigabe ? "FB2-Testaudio-Freigabe ist aus; keine Wiedergabe möglich." : "FB2-Testaudio-Freigabe ist aktiv und muss vor dem gesperrten Pfad zurückgenommen werden.",
                "Der vorbereitete Pfad bleibt stumm, bis ein späterer Einzeltest bewusst freigegeben wird.",
                audioOhneFreigabe ? "Sperre dokumentieren und keine Audioausgabe starten." : "FB2-Testaudio-Freigabe ausschalten und Pfad erneut prüfen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                4,
                "PTT-Trennung",
                pttBleibtGesperrt ? "OK" : "Sperre",
                pttBleibtGesperrt ? "PTT ist aus, Sendemotor-PTT ist nicht freigegeben und produktiver FB2-TX bleibt gesperrt." : "PTT oder Sendemotor-Freigabe ist aktiv.",
                "Audioausgabe und PTT bleiben getrennt; dieser Pfad darf keine CAT-PTT auslösen.",
                pttBleibtGesperrt ? "PTT-Trennung im nächsten Laborbeleg mitführen." : "PTT beenden und Sendemotor-Freigabe zurücknehmen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                5,
                "Rückfall",
                rueckfallOk ? "OK" : "Warnung",
                "FB1/Mesh bleibt der produktive Funkpfad; der MVP-Ausgabepfad ist nur Laborvorbereitung.",
                "Bei Zweifel an Audio, Kanal oder RX sofort bei FB1/Mesh bleiben.",
                rueckfallOk ? "Rückfallpfad in Bericht und Export sichtbar lassen." : "Rückfallpfad aus der Audio-/PTT-Prüfung nachführen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                6,
                "Audioformat",
                grenzenOk ? "OK" : "Sperre",
                $"Erwartet PCM mono 16 bit mit {48000:N0} Hz; kein anderes Ausgabeformat wird für den MVP-Pfad freigegeben.",
                "Der MVP-Testpfad darf nur mit bekanntem PCM-Format und fester Abtastrate vorbereitet werden.",
                grenzenOk ? "Formatgrenze für den späteren Einzeltest beibehalten." : "Audioformat und Abtastrate vor dem nächsten MVP-Schritt festlegen."),
            new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfadPunkt(
                7,
                "Pegelgrenzen",
                grenzenOk ? "OK" : "Sperre",
                $"Spitzenwert maximal {0.7:0.00}, Effektivwert maximal {0.35:0.00}; echte Pegelprüfung bleibt ein eigener Einzeltest.",
                "Zu hohe Pegel dürfen den späteren lokalen Audiotest sperren, bevor ein TRX-Eingang erreicht wird.",
                grenzenOk ? "Pegelgrenzen im nächsten Testaudio-Beleg mitführen." : "Pegelgrenzen vor einer späteren Wiedergabefreigabe definieren.")
        };

        // Only points 1, 3, 4, 6 and 7 can read "Sperre". A missing output or fallback yields only
        // "Warnung".
        var blockierend = punkte.Count(punkt => IstSperre(punkt.Status));
        // Without blocks, the chosen output alone decides "OK" versus "Warnung". The fallback
        // warning does not lower the status.
        var status = blockierend > 0 ? "Sperre" : audioausgangBereit ? "OK" : "Warnung";
        // Ready repeats every gate, including the fallback, so status "OK" with a missing fallback
        // still gives false.
        var bereit = status == "OK"
            && audioPttPruefungBereit
            && audioOhneFreigabe
            && pttBleibtGesperrt
            && grenzenOk
            && rueckfallOk;
        // Whenever ready is false and nothing blocks, the summary uses the missing-output text.
        var kurzfassung = bereit
            ? $"FB2-MVP-Audio-Ausgabepfad: {pruefung.MvpModus} über {ausgangname} vorbereitet, aber stumm und PTT-gesperrt."
            : blockierend > 0
                ? $"FB2-MVP-Audio-Ausgabepfad: gesperrt, {blockierend} blockierende Punkt(e); Audiofreigabe oder PTT-Zustand prüfen."
                : "FB2-MVP-Audio-Ausgabepfad: Ausgang noch nicht ausgewählt; Pfad bleibt stumm und PTT-gesperrt.";
        // The N0 format follows the current culture, so 48000 appears as "48,000" or "48.000"
        // depending on the thread's culture.
        var pfadzeile = $"FB2-MVP-Audio-Ausgabepfad · Status {status} · MVP-Modus {pruefung.MvpModus} · Ausgang {ausgangname} · Format PCM mono 16 bit · {48000:N0} Hz · Pegel max {0.7:0.00}/{0.35:0.00} · Audio {(audioOhneFreigabe ? "gesperrt" : "freigegeben")} · PTT {(pttBleibtGesperrt ? "gesperrt" : "prüfen")} · Kein produktiver FB2-TX";
        var naechsteAktion = bereit
            ? "Als nächsten Schritt Audioton/Loopback weiter nur lokal vorbereiten; echte Ausgabe bleibt bis zum Einzeltest gesperrt."
            : blockierend > 0
                ? "Audiofreigabe zurücknehmen, PTT beenden und den gesperrten Ausgabepfad erneut prüfen."
                : "Audioausgang auswählen und den gesperrten Ausgabepfad erneut bewerten.";

        // The format, sample rate and levels are passed as the same literals used in the texts
        // above. The point count is always 7.
        return new FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad(
            status,
            bereit,
            audioOhneFreigabe,
            pttBleibtGesperrt,
            true,
            grenzenOk,
            rueckfallOk,
            pruefung.MvpModus,
            ausgangname,
            "PCM mono 16 bit",
            48_000,
            0.7,
            0.35,
            punkte.Length,
            blockierend,
            kurzfassung,
            pfadzeile,
            naechsteAktion,
            punkte);
    }

    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MvpAudioAusgabepfadBerichtAbschnitt(FunkbrueckeBetaFolgebelegFb2MvpAudioAusgabepfad ausgabepfad)
    {
        // This uses the same point rendering as the other report sections; the record's Pfadzeile
        // leads the detail text.
        var punkte = string.Join(" · ", ausgabepfad.Punkte.Select(punkt => $"{punkt.Nummer:00} {punkt.Bereich} {punkt.Status}: Nachweis {punkt.Nachweis}, Freigabe {punkt.Freigabe}"));
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Folgebeleg-FB2-MVP-Audio-Ausgabepfad",
            ausgabepfad.Status,
            ausgabepfad.Kurzfassung,
            ausgabepfad.Pfadzeile + " · " + punkte,
            ausgabepfad.NaechsteAktion);
    }
}
