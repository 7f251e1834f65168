/*
 * Mesh routing, received-packet handling, ARQ retry tracking and live 2-FSK reception for the main
 * view model. Learned mesh links are pruned by age before routes and diagnoses are built from
 * them, and the route table keeps at most twelve rows. Incoming form, file-chunk and file-NACK
 * packets update their lists, transfer state and monitors. Packets that need an acknowledgement
 * enter the ARQ send window, and a periodic check queues due retries and reports entries that
 * newly failed. Live audio is buffered at 48 kHz. Once enough has collected, a copy is demodulated
 * on a worker thread and the result is posted back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Modem;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel
{
    private static FeldtestKurzstartStatus BetriebsstartStatusZuKurzstartStatus(BetriebsStartStatus status)
    {
        // Any start status not listed maps to Offen rather than failing.
        return status switch
        {
            BetriebsStartStatus.Sperre => Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Sperre,
            BetriebsStartStatus.Warnung => Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Warnung,
            BetriebsStartStatus.Ok => Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Bereit,
            _ => Funkbruecke.Core.Kern.FeldtestKurzstartStatus.Offen,
        };
    }

    /// <summary>
    /// Prunes expired links first so the snapshot only holds links inside the retention time.
    /// ToArray gives a copy, so later pruning or learning does not change what the caller holds.
    /// </summary>
    private IReadOnlyList<MeshLink> ErzeugeMeshLinks(DateTimeOffset jetzt)
    {
        EntferneAlteMeshLinks(jetzt);

        return _meshGelernteLinks.ToArray();
    }

    /// <summary>
    /// Returns the larger of the map-history time and the maximum link age. For example, with 10
    /// min history and 5 min link age, links are kept 10 min. The map can then still show them,
    /// while the diagnosis below is told to use only the shorter link age.
    /// </summary>
    private TimeSpan MeshLinkSpeicherHaltezeit()
    {
        return MeshKartenVerlaufHaltezeit > MeshLinkMaximalesAlter
            ? MeshKartenVerlaufHaltezeit
            : MeshLinkMaximalesAlter;
    }

    /// <summary>
    /// Drops every learned link whose origin callsign matches, ignoring case, whatever its age.
    /// </summary>
    private void EntferneGelernteMeshLinksVon(string rufzeichen)
    {
        _meshGelernteLinks.RemoveAll(link =>
            link.VonRufzeichen.Equals(rufzeichen, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The comparison is strict, so a link exactly as old as the retention time survives this pass.
    /// The retention time is recomputed for each link.
    /// </summary>
    private void EntferneAlteMeshLinks(DateTimeOffset jetzt)
    {
        _meshGelernteLinks.RemoveAll(link => jetzt - link.ZuletztGehoert > MeshLinkSpeicherHaltezeit());
    }

    /// <summary>
    /// Broadcast targets and missing routes only change the summary text. The route table is left
    /// untouched, so a stale row for a now unreachable target stays visible.
    /// </summary>
    private void AktualisiereMeshRouteAnzeige(string ziel, MeshRoute? route)
    {
        if (ziel.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            MeshAktuelleRoute = "Rundruf an ALLE: keine Einzelroute nötig.";
            return;
        }

        if (route is null)
        {
            MeshAktuelleRoute = $"Keine Route nach {ziel}.";
            return;
        }

        MeshAktuelleRoute = $"{FormatierePfad(route.Pfad)} · nächster Hop {route.NaechsterHop} · {route.GesamtLatenzMs} ms · Sicherheit {route.SicherheitProzent} %.";

        var zeile = new MeshRouteZeile(
            Ziel: route.ZielRufzeichen,
            NaechsterHop: route.NaechsterHop,
            Pfad: FormatierePfad(route.Pfad),
            Hops: route.HopAnzahl.ToString(),
            Latenz: $"{route.GesamtLatenzMs} ms",
            Sicherheit: $"{route.SicherheitProzent} %",
            Bewertung: $"{route.Kosten:0}");

        // An existing row for the same target is replaced in place and keeps its position. Only
        // new targets are added at the top.
        for (var i = 0; i < MeshRouten.Count; i++)
        {
            if (MeshRouten[i].Ziel.Equals(route.ZielRufzeichen, StringComparison.OrdinalIgnoreCase))
            {
                MeshRouten[i] = zeile;
                return;
            }
        }

        MeshRouten.Insert(0, zeile);
        // New targets go in at index 0, so trimming from the end drops the rows inserted longest
        // ago once there are more than twelve.
        while (MeshRouten.Count > 12)
        {
            MeshRouten.RemoveAt(MeshRouten.Count - 1);
        }
    }

    private void AktualisiereMeshMehrstationsDiagnose(
        string ziel,
        IReadOnlyList<MeshLink> links,
        DateTimeOffset jetzt)
    {
        // Routing uses the shorter MeshLinkMaximalesAlter, not the longer retention time, so links
        // kept only for the map count as expired here.
        var diagnose = MeshRoutenRechner.ErzeugeMehrstationsDiagnose(
            EigenesRufzeichen,
            ziel,
            links,
            jetzt,
            maximaleHops: MeshMaximaleHopsAktuell,
            maximaleLinkAlterung: MeshLinkMaximalesAlter);
        // The expired/weak detail is only appended when at least one of the two counts is nonzero.
        var details = diagnose.AbgelaufeneLinks > 0 || diagnose.SchwacheLinks > 0
            ? $" Abgelaufen: {diagnose.AbgelaufeneLinks}, schwach: {diagnose.SchwacheLinks}."
            : string.Empty;

        MeshMehrstationsDiagnoseStatus =
            $"{diagnose.Status}: {diagnose.Meldung} Nächster Schritt: {diagnose.NaechsteAktion}.{details}";

        // Refreshes the field-test export overview through its throttled variant, since this runs
        // on every route diagnosis.
        AktualisiereFeldtestExportUebersichtGedrosselt();
    }

    /// <summary>
    /// Appends a callsign unless the path already ends with it, ignoring case. For example, [A, B]
    /// plus "b" returns the same list, and [A, B] plus "C" returns a new list [A, B, C].
    /// </summary>
    private static IReadOnlyList<string> ErgaenzePfad(IReadOnlyList<string> pfad, string rufzeichen)
    {
        if (pfad.Count > 0 && pfad[^1].Equals(rufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            return pfad;
        }

        return [.. pfad, rufzeichen];
    }

    private static string FormatierePfad(IEnumerable<string> pfad)
    {
        return string.Join(" → ", pfad);
    }

    /// <summary>
    /// Rounds to whole seconds and clamps negative ages to 0. From 60 s on, it shows whole minutes
    /// by integer division: 59.6 s rounds to 60 and gives "1 min", and 119 s also gives "1 min".
    /// </summary>
    private static string FormatiereAlter(TimeSpan alter)
    {
        var sekunden = Math.Max(0, (int)Math.Round(alter.TotalSeconds));
        return sekunden < 60 ? $"{sekunden} s" : $"{sekunden / 60} min";
    }

    /// <summary>
    /// Adds a type-specific summary to the archive status. If a status packet does not decode, or
    /// the type is anything other than status, form or file chunk, basisStatus is returned
    /// unchanged.
    /// </summary>
    private string ErmittleArchivStatus(FunkbrueckePaket paket, string basisStatus)
    {
        if (paket.Typ == PaketTyp.Status &&
            MeshStatusCodec.VersucheDekodieren(paket.Nutzlast, out var status, out _) &&
            status is not null)
        {
            return $"{basisStatus} · Mesh-Status {status.Rufzeichen} · {status.Nachbarn.Count} Nachbar(n), {status.Erreichbarkeiten.Count} Ziel(e)";
        }

        if (paket.Typ == PaketTyp.Formular)
        {
            if (!FormularNutzlastParser.VersucheParsen(paket.Nutzlast, out var formular, out _) ||
                formular is null)
            {
                return basisStatus + " · Formular ungeprüft";
            }

            var felder = formular.Felder.Count == 0
                ? "keine Felder"
                : string.Join(", ", formular.Felder.Keys);

            return $"{basisStatus} · Formular {formular.Name} · Felder: {felder}";
        }

        if (paket.Typ == PaketTyp.DateiChunk)
        {
            if (!DateiTransferCodec.VersucheDekodieren(paket.Nutzlast, out var chunk, out _) ||
                chunk is null)
            {
                return basisStatus + " · Datei-Chunk ungeprüft";
            }

            // ChunkIndex is zero-based, hence the +1 for display: index 0 of 4 reads "Chunk 1/4".
            return $"{basisStatus} · Datei {chunk.Dateiname} · Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl}";
        }

        return basisStatus;
    }

    private void VerarbeiteFormularPaket(FunkbrueckePaket paket)
    {
        // An unparsable form still gets a row at the top of the received list, with the parser's
        // error in the field column and the raw payload kept.
        if (!FormularNutzlastParser.VersucheParsen(paket.Nutzlast, out var formular, out var fehler) || formular is null)
        {
            EmpfangeneFormulare.Insert(
                0,
                new EmpfangenesFormularZeile(
                    Sequenz: $"#{paket.Sequenznummer}",
                    Von: paket.Absender,
                    Name: "unbekannt",
                    Kategorie: "unbekannt",
                    Status: "Fehler",
                    Felder: fehler,
                    Nutzlast: paket.Nutzlast));
            FormularStatus = $"Formular-RX konnte Sequenz {paket.Sequenznummer} nicht auswerten: {fehler}";
            FuegeDiagnoseHinzu("Formular-RX", "Fehler", FormularStatus);
            return;
        }

        var felderText = formular.Felder.Count == 0
            ? "keine Formularfelder"
            : string.Join("; ", formular.Felder.Select(feld => $"{feld.Key}={feld.Value}"));
        EmpfangeneFormulare.Insert(
            0,
            new EmpfangenesFormularZeile(
                Sequenz: $"#{paket.Sequenznummer}",
                Von: paket.Absender,
                Name: formular.Name,
                Kategorie: formular.Kategorie,
                Status: "OK",
                Felder: felderText,
                Nutzlast: paket.Nutzlast));

        // Keeps the newest 30 received forms. New rows are inserted at index 0, so the oldest fall
        // off the end.
        while (EmpfangeneFormulare.Count > 30)
        {
            EmpfangeneFormulare.RemoveAt(EmpfangeneFormulare.Count - 1);
        }

        // Switches the selected form template only if one with the same name exists, ignoring
        // case. Otherwise the current selection stays.
        AusgewaehltesFormular = Formulare.FirstOrDefault(formularZeile =>
            formularZeile.Name.Equals(formular.Name, StringComparison.OrdinalIgnoreCase))
            ?? AusgewaehltesFormular;
        FormularName = formular.Name;
        FormularKategorie = formular.Kategorie;
        FormularFelderText = string.Join(", ", formular.Felder.Keys);
        // Puts the received values into the editor as one key=value per line, with each key passed
        // through ErzeugeSchluessel.
        FormularWerteText = string.Join(
            Environment.NewLine,
            formular.Felder.Select(feld => $"{ErzeugeSchluessel(feld.Key)}={feld.Value}"));
        FormularStatus = $"Formular-RX übernommen: {formular.Name}, {formular.Felder.Count} Feld(er), Sequenz {paket.Sequenznummer}.";
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Formular", $"{formular.Name}: {formular.Felder.Count} Feld(er) übernommen.");
        FuegeDiagnoseHinzu("Formular-RX", "OK", FormularStatus);
    }

    private void VerarbeiteDateiChunkPaket(FunkbrueckePaket paket)
    {
        if (!DateiTransferCodec.VersucheDekodieren(paket.Nutzlast, out var chunk, out var fehler) || chunk is null)
        {
            DateiTransferStatus = $"Datei-Chunk Sequenz {paket.Sequenznummer} verworfen: {fehler}";
            FuegeDiagnoseHinzu("Datei-RX", "Fehler", DateiTransferStatus);
            AktualisiereDateiTransfer(new DateiTransferZeile("-", "unbekannt", "RX", "Fehler", "-", 0, "-", fehler));
            return;
        }

            // Stores the sender per file id before the chunk is collected. A later chunk of the
            // same file overwrites it with that packet's sender.
            _dateiAbsender[chunk.DateiId] = paket.Absender;

            var ergebnis = _dateiChunkSammler.Uebernehme(chunk);
            var chunkText = $"{ergebnis.EmpfangeneChunks}/{ergebnis.ChunkAnzahl}";
            var fehlende = FormatiereChunkListe(ergebnis.FehlendeChunkIndizes);
        // The row status comes from two flags. An incomplete file shows "empfängt", a complete one
        // with a matching checksum "vollständig", and a complete one with a failed checksum
        // "CRC-Fehler".
        AktualisiereDateiTransfer(new DateiTransferZeile(
            DateiId: ergebnis.DateiId,
            Dateiname: ergebnis.Dateiname,
            Richtung: "RX",
            Status: ergebnis.Vollstaendig ? (ergebnis.PruefsummeOk ? "vollständig" : "CRC-Fehler") : "empfängt",
            Fortschritt: chunkText,
            FortschrittProzent: ergebnis.FortschrittProzent,
            FehlendeChunks: fehlende,
            Meldung: ergebnis.Meldung));
        DateiTransferStatus = ergebnis.Meldung;
        FehlendeDateiChunks = ergebnis.FehlendeChunkIndizes.Count == 0
            ? "keine offenen Datei-Chunks"
            : $"{ergebnis.Dateiname}: {fehlende}";
        // Only an incomplete result is remembered. Completing a file, even with a CRC error,
        // clears it before the mesh file work list is refreshed.
        _letztesUnvollstaendigesDateiErgebnis = ergebnis.Vollstaendig ? null : ergebnis;
        AktualisiereMeshDateiArbeitsliste();
        FuegePaketMonitorHinzu("RX", paket.Sequenznummer.ToString(), "Datei", $"{chunk.Dateiname} Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl}");

        // The file is written to disk only when every chunk has arrived and the checksum matched.
        // Both other cases stop here after the display update.
        if (!ergebnis.Vollstaendig)
        {
            return;
        }

        if (!ergebnis.PruefsummeOk)
        {
            FuegeDiagnoseHinzu("Datei-RX", "Fehler", ergebnis.Meldung);
            return;
        }

            var gespeichertePfad = SpeichereEmpfangeneDatei(ergebnis.Dateiname, ergebnis.Daten);
            LetzteEmpfangeneDatei = gespeichertePfad;
        DateiTransferStatus = "Datei vollständig empfangen und gespeichert: " + gespeichertePfad;
        FuegeDiagnoseHinzu("Datei-RX", "OK", DateiTransferStatus);
    }

    /// <summary>
    /// Returns false when the payload is not a chunk request, leaving the caller to handle the
    /// packet another way. Returns true once the missing chunks have been prepared for resending to
    /// the packet's sender.
    /// </summary>
    private bool VerarbeiteDateiNackPaket(FunkbrueckePaket paket)
    {
        if (!DateiTransferCodec.VersucheAnforderungDekodieren(paket.Nutzlast, out var anforderung, out _) ||
            anforderung is null)
        {
            return false;
        }

        BereiteDateiChunksZurWiederholung(anforderung, paket.Absender);
        FuegePaketMonitorHinzu(
            "RX",
            paket.Sequenznummer.ToString(),
            "Datei-NACK",
            $"{anforderung.Dateiname}: {FormatiereChunkListe(anforderung.FehlendeChunkIndizes)}");
        return true;
    }

    private void RegistriereArqPaket(FunkbrueckePaket paket, string rahmenText)
    {
        // Only packets that ask for an acknowledgement are tracked. ACK and NACK packets
        // themselves are excluded, so acknowledgements never wait for acknowledgements of their
        // own.
        if (!paket.AckErforderlich ||
            paket.Typ is PaketTyp.Ack or PaketTyp.Nack)
        {
            return;
        }

        // The window is stamped in UTC, while the wait time shown in the diagnosis is converted to
        // local time.
        var eintrag = _arqSendefenster.FuegeHinzu(paket.Sequenznummer, paket.Empfaenger, rahmenText, DateTimeOffset.UtcNow);
        FuegePaketMonitorHinzu("TX", paket.Sequenznummer.ToString(), "ARQ", $"ACK-Fenster für {paket.Empfaenger}, Timeout {ArqTimeoutSekunden} s.");
        FuegeDiagnoseHinzu("ARQ", "Wartet", $"Sequenz {paket.Sequenznummer} wartet bis {eintrag.NaechstePruefung.ToLocalTime():HH:mm:ss} auf ACK.");
        AktualisiereArqAnzeige($"ARQ Sequenz {paket.Sequenznummer} wartet auf ACK von {paket.Empfaenger}.");
    }

    /// <summary>
    /// Without automatic ARQ, only a forced check runs. An unforced check also returns early when
    /// no entry is open, which avoids rebuilding the display on every timer tick.
    /// </summary>
    private void PruefeArqFenster(bool erzwingePruefung = false)
    {
        if (!ArqAutomatischAktiv && !erzwingePruefung)
        {
            return;
        }

        var offeneVorher = _arqSendefenster.Eintraege;

        if (!erzwingePruefung && !offeneVorher.Any(eintrag => eintrag.IstOffen))
        {
            return;
        }

        // Statuses are recorded before the window is checked so that only entries which become
        // Fehlgeschlagen in this pass are reported. ToDictionary throws if two entries share a
        // sequence number.
        var vorherigeStatus = offeneVorher.ToDictionary(eintrag => eintrag.Sequenznummer, eintrag => eintrag.Status);
        var wiederholungen = _arqSendefenster.PruefeFaelligeWiederholungen(DateTimeOffset.UtcNow);

        foreach (var wiederholung in wiederholungen)
        {
            var eintrag = wiederholung.Eintrag;
            LetzterPaketRahmen = wiederholung.RahmenText;
            // Retries are inserted at the front of the send queue, so they go out before orders
            // already waiting. LetzterPaketRahmen ends up holding the last retry's frame.
            Sendewarteschlange.Insert(
                0,
                new SendeAuftrag(
                    Typ: "ARQ",
                    Ziel: eintrag.Ziel,
                    Inhalt: $"Sequenz {eintrag.Sequenznummer} Wiederholung {eintrag.Wiederholungen}",
                    Status: "bereit zur Wiederholung",
                    RahmenText: wiederholung.RahmenText,
                    AckErforderlich: true,
                    Sequenznummer: eintrag.Sequenznummer));
            FuegePaketMonitorHinzu("TX", eintrag.Sequenznummer.ToString(), "ARQ", $"Wiederholung {eintrag.Wiederholungen}/{eintrag.MaximaleWiederholungen} für {eintrag.Ziel} vorbereitet.");
            FuegeDiagnoseHinzu("ARQ", "Wiederholung", $"Sequenz {eintrag.Sequenznummer}: {eintrag.Meldung}.");
        }

        var fehlgeschlagen = _arqSendefenster.Eintraege
            .Where(eintrag =>
                eintrag.Status == ArqSendeStatus.Fehlgeschlagen &&
                (!vorherigeStatus.TryGetValue(eintrag.Sequenznummer, out var alterStatus) ||
                 alterStatus != ArqSendeStatus.Fehlgeschlagen))
            .ToArray();

        foreach (var fehler in fehlgeschlagen)
        {
            MarkiereSendungenZuSequenz(fehler.Sequenznummer, "ARQ fehlgeschlagen");
            FuegePaketMonitorHinzu("TX", fehler.Sequenznummer.ToString(), "ARQ", "Keine Bestätigung nach maximalen Wiederholungen.");
            FuegeDiagnoseHinzu("ARQ", "Fehler", $"Sequenz {fehler.Sequenznummer}: {fehler.Meldung}.");
        }

        // Status text priority: prepared retries, then new failures, then a forced check with
        // nothing due. Null lets AktualisiereArqAnzeige build its own open/confirmed summary.
        var status = wiederholungen.Count > 0
            ? $"ARQ hat {wiederholungen.Count} Wiederholung(en) vorbereitet."
            : fehlgeschlagen.Length > 0
                ? $"ARQ: {fehlgeschlagen.Length} Sendung(en) ohne ACK fehlgeschlagen."
                : erzwingePruefung ? "ARQ geprüft: keine fällige Wiederholung." : null;

        AktualisiereArqAnzeige(status);
    }

    private void AktualisiereArqAnzeige(string? statusText = null)
    {
        var eintraege = _arqSendefenster.Eintraege;

        // Rebuilds the whole list from the window each time instead of patching rows. A confirmed
        // entry shows "erledigt", a failed one "gestoppt", and an open one its next check time.
        ArqEintraege.Clear();
        foreach (var eintrag in eintraege)
        {
            var naechstePruefung = eintrag.Status is ArqSendeStatus.Bestaetigt
                ? "erledigt"
                : eintrag.Status is ArqSendeStatus.Fehlgeschlagen
                    ? "gestoppt"
                    : eintrag.NaechstePruefung.ToLocalTime().ToString("HH:mm:ss");

            ArqEintraege.Add(new ArqZeile(
                Sequenz: $"#{eintrag.Sequenznummer}",
                Ziel: eintrag.Ziel,
                Status: ArqStatusText(eintrag.Status),
                Wiederholungen: $"{eintrag.Wiederholungen}/{eintrag.MaximaleWiederholungen}",
                NaechsteAktion: naechstePruefung,
                Meldung: eintrag.Meldung));
        }

        var offen = eintraege.Count(eintrag => eintrag.IstOffen);
        var bestaetigt = eintraege.Count(eintrag => eintrag.Status == ArqSendeStatus.Bestaetigt);
        var fehlgeschlagen = eintraege.Count(eintrag => eintrag.Status == ArqSendeStatus.Fehlgeschlagen);
        var wiederholungen = eintraege.Sum(eintrag => eintrag.Wiederholungen);
        ArqStatus = statusText ?? (offen > 0
            ? $"ARQ aktiv: {offen} offen, {wiederholungen} Wiederholung(en), Timeout {ArqTimeoutSekunden} s."
            : $"ARQ bereit: {bestaetigt} bestätigt, {fehlgeschlagen} fehlgeschlagen, Timeout {ArqTimeoutSekunden} s.");
        AktualisiereStatusKachel("ARQ", offen > 0 ? $"{offen} offen" : "bereit", $"{wiederholungen} Wdh · {fehlgeschlagen} Fehler");
        AktualisiereEinfachQsoLage();
        // Routine summary refreshes use the throttled short-start update. An explicit status
        // message refreshes it at once.
        if (statusText is null)
        {
            AktualisiereFeldtestKurzstartGedrosselt();
        }
        else
        {
            AktualisiereFeldtestKurzstart();
        }
    }

    private void UebernehmeDemodulationsErgebnis(ZweiFskDemodulationsErgebnis ergebnis)
    {
        LetzterDemodulierterText = ergebnis.Text;
        // Signal quality arrives as a fraction and is shown as a whole percent clamped to 0..100.
        // For example, 0.873 becomes 87, and 1.2 becomes 100.
        LetzteSignalQualitaetProzent = (int)Math.Clamp(Math.Round(ergebnis.SignalQualitaet * 100), 0, 100);
        DemodulatorStatus = ergebnis.Meldung;

        // When no FB1 frame was decoded, the raw text is searched for an FB2 link beacon first,
        // then for an FB2 frame. Only if neither is found is the demodulator message logged as an
        // error.
        if (!ergebnis.Erfolgreich || ergebnis.Paket is null || string.IsNullOrWhiteSpace(ergebnis.RahmenText))
        {
            if (Fb2LinkBakeCodec.VersucheFindenUndDekodieren(ergebnis.Text, out var vollstaendigerBakeText, out var bake, out _)
                && bake is not null)
            {
                VerarbeiteFb2LinkBake(bake, vollstaendigerBakeText, "2-FSK-RX");
                return;
            }

            if (Fb2RahmenCodec.VersucheFindenRahmen(ergebnis.Text, out var vollstaendigerFb2Text, out var fb2Rahmen, out _)
                && fb2Rahmen is not null)
            {
                VerarbeiteFb2Rahmen(fb2Rahmen, vollstaendigerFb2Text, "2-FSK-RX");
                return;
            }

            FuegeDiagnoseHinzu("2-FSK-RX", "Fehler", ergebnis.Meldung);
            FuegePaketMonitorHinzu("RX", "-", "2-FSK", ergebnis.Meldung);
            return;
        }

        // Records when and from whom the last FB1 frame was heard, for the FB1 listen-window
        // state.
        EmpfangsRahmenEingabe = ergebnis.RahmenText;
        _letztesFb1SignalGehoert = DateTimeOffset.UtcNow;
        _letztesFb1HorchfensterRahmen = ergebnis.RahmenText;
        _letztesFb1SignalAbsender = ergebnis.Paket.Absender;
        Fb1HorchfensterStatus = $"FB1-Rahmen gehört: Sequenz {ergebnis.Paket.Sequenznummer} von {ergebnis.Paket.Absender}.";
        FuegeAudioMonitorHinzu("RX", "2-FSK", $"FB1 demoduliert, Qualität {LetzteSignalQualitaetProzent} %.");
        FuegeDiagnoseHinzu("2-FSK-RX", "OK", ergebnis.Meldung);
        // The frame text is decoded a second time only to read compression metadata for the hint.
        // The packet passed on is still the one from the demodulation result.
        var kompressionsHinweis = FunkbrueckePaketCodec.VersucheDekodierenMitMetadaten(ergebnis.RahmenText, out var paket, out _) && paket is not null
            ? FormatiereKompressionsHinweis(paket)
            : string.Empty;
        VerarbeiteEmpfangenesPaket(ergebnis.Paket, ergebnis.RahmenText, kompressionsHinweis);
    }

    private void SetzeDemodulatorParameterStatus()
    {
        DemodulatorStatus = $"2-FSK: {ModemBaudrate} Baud, Mark {MarkFrequenzHz:0} Hz, Space {SpaceFrequenzHz:0} Hz, RX-Suche ±{RxFrequenzSuchbereichHz:0} Hz.";
    }

    /// <summary>
    /// Maps 0–3000 Hz onto 128 waterfall bins and clamps out-of-range values. For example, 1500 Hz
    /// gives 63.5, which Math.Round's default to-even rule makes bin 64, and 3000 Hz or more gives
    /// 127.
    /// </summary>
    private static int FrequenzZuWasserfallBin(double frequenzHz)
    {
        return Math.Clamp((int)Math.Round(frequenzHz / 3000d * 127d), 0, 127);
    }

    /// <summary>
    /// Both the FB1 sample list and the FB2 audio buffer receive every block. The FB2 continuous-RX
    /// evaluation is scheduled even when live FB1 RX is off.
    /// </summary>
    private void AktualisiereLiveRxPuffer(IReadOnlyList<double> neueSamples)
    {
        if (neueSamples.Count == 0)
        {
            return;
        }

        _liveRxSamples.AddRange(neueSamples);
        _fb2LiveRxAudioPuffer.FuegeSamplesHinzu(neueSamples);

        // The buffer length is limited to 5–60 seconds at 48 kHz, and the oldest samples are
        // dropped first. For example, a setting of 20 keeps 960,000 samples, and a setting of 2 is
        // raised to 5 seconds (240,000 samples).
        var maxSekunden = Math.Clamp(LiveRxPufferSekunden, 5, 60);
        var maxSamples = 48000 * maxSekunden;
        if (_liveRxSamples.Count > maxSamples)
        {
            _liveRxSamples.RemoveRange(0, _liveRxSamples.Count - maxSamples);
        }

        if (!Fb2DauerRxAktiv)
        {
            AktualisiereFb2LiveRxPraxisstatus("Audio puffert");
        }

        PlaneFb2DauerRxAuswertung();

        if (!LiveZweiFskRxAktiv)
        {
            return;
        }

        var jetzt = DateTimeOffset.UtcNow;
        var mindestpuffer = 48000 * 3;
        // A new FB1 evaluation starts only when none is running, at least 3 seconds of audio
        // (144,000 samples) are buffered, and 4 seconds have passed since the last start.
        if (_liveRxAuswertungLaeuft || _liveRxSamples.Count < mindestpuffer || jetzt - _letzteLiveRxAuswertung < TimeSpan.FromSeconds(4))
        {
            return;
        }

        // The timestamp and running flag are set before the task starts, so the next audio block
        // cannot start a second, overlapping evaluation.
        _letzteLiveRxAuswertung = jetzt;
        _liveRxAuswertungLaeuft = true;
        // The worker gets a copy of the buffer, so appending and trimming on the UI thread cannot
        // change the samples being demodulated.
        var samples = _liveRxSamples.ToArray();
        _ = WerteLiveRxAsync(samples);
    }

    private async Task WerteLiveRxAsync(double[] samples)
    {
        try
        {
            // Modem settings are read into locals before Task.Run, so the worker thread does not
            // read view-model properties while the UI may be changing them.
            var baudrate = ModemBaudrate;
            var markHz = MarkFrequenzHz;
            var spaceHz = SpaceFrequenzHz;
            var suchbereichHz = RxFrequenzSuchbereichHz;
            var suchschrittHz = RxFrequenzSuchschrittHz;
            var ergebnis = await Task.Run(() => _modem.DemoduliereFb1RahmenMitTaktsuche(
                samples,
                baudrate,
                markHz,
                spaceHz,
                48000,
                frequenzSuchbereichHz: suchbereichHz,
                frequenzSchrittHz: suchschrittHz));

            // The result is applied on the UI thread because it updates bound properties and
            // collections.
            Dispatcher.UIThread.Post(() =>
            {
                UebernehmeLiveDemodulationsErgebnis(ergebnis);
            });
        }
        catch (Exception ex)
        {
            // On failure the running flag is cleared here, on the UI thread, so a later buffer
            // update can start a new evaluation.
            Dispatcher.UIThread.Post(() =>
            {
                DemodulatorStatus = "Live-RX-Fehler: " + ex.Message;
                FuegeDiagnoseHinzu("2-FSK-RX", "Fehler", ex.Message);
                _liveRxAuswertungLaeuft = false;
            });
        }
    }
}
