/*
 * Builds and checks a chain of checksummed lab records for re-analysing a recorded WAV against a
 * stored RX test report. The chain runs: an event from a report protocol and run status, a
 * five-row balance from the event, a ranked comparison entry from the balance, a comparison of at
 * most twelve entries, a per-protocol report history joined to that comparison, and an RX decision
 * with stability scores and per-field-series balances. Each record carries a 16-bit checksum over
 * a length-prefixed, big-endian byte serialisation of its fields, and each Pruefe method
 * recomputes it from the stored fields. Severity is passed along through fixed German phrases, so
 * the substring tests in the creators, raters and filters must keep matching each other. The
 * static class holds no state, and every decision entry is built with productive release false,
 * which its verifier requires.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2SchmalbandRxWavWiederanalyseEreignisCodec
{
    /// <summary>
    /// Combines a stored report protocol, the current run status and a checksum of the WAV samples
    /// into one re-analysis event. Invalid inputs do not stop creation: they only change the
    /// deviation text and the next action, so a caller always gets an event back once both
    /// arguments are non-null.
    /// </summary>
    public static Fb2SchmalbandRxWavWiederanalyseEreignis ErzeugeEreignis(
        Fb2SchmalbandRxPruefberichtProtokoll protokoll,
        Fb2SchmalbandRundlaufStatus status,
        ushort audioSamplePruefsumme)
    {
        // Null arguments throw, while PruefeEreignis returns false for a null event; creators fail
        // loudly and verifiers only report.
        ArgumentNullException.ThrowIfNull(protokoll);
        ArgumentNullException.ThrowIfNull(status);

        // Both validity checks are computed before anything else because ErzeugeAbweichungsstatus
        // and ErzeugeNaechsteAktion both need them; a failed check becomes text in the event, not
        // an exception.
        var protokollGueltig = Fb2SchmalbandRxPruefberichtProtokollCodec.PruefeProtokoll(protokoll);
        var statusGueltig = Fb2SchmalbandRundlauf.PruefeStatus(status);
        var auswertung = status.RxTestAuswertung;
        var pruefbericht = status.RxKettenEreignis.Pruefbericht;
        // Compares the checksum stored in the old protocol with the checksum of the report that
        // the current run rebuilt, so equal means the saved report and today's reference agree.
        var berichtPruefsummeGleich = protokoll.BerichtPruefsumme == pruefbericht.BerichtPruefsumme;
        // Lists every problem found, in a fixed order; the resulting phrases are later searched by
        // BewerteVergleichPrioritaet and BewerteRxEntscheidung, so they must not be reworded on
        // their own.
        var abweichungsstatus = ErzeugeAbweichungsstatus(
            protokollGueltig,
            statusGueltig,
            auswertung.IstGueltig,
            berichtPruefsummeGleich,
            auswertung.SampleAbweichung,
            auswertung.IstAuswertbar);
        // Unlike the deviation text, the next action names only the highest-precedence problem,
        // for example a bad protocol checksum wins over a differing report checksum.
        var naechsteAktion = ErzeugeNaechsteAktion(
            protokollGueltig,
            statusGueltig,
            auswertung,
            berichtPruefsummeGleich);
        // Checksums are printed with X4, four uppercase hex digits with leading zeros, so 0x00AF
        // appears as 00AF. The message is part of the checksummed event, so any change to its
        // wording changes every event checksum.
        var meldung =
            $"WAV-Wiederanalyse {abweichungsstatus}: Protokoll {protokoll.ProtokollId}, Bericht alt {protokoll.BerichtPruefsumme:X4}/aktuell {pruefbericht.BerichtPruefsumme:X4}, Audio-CRC {audioSamplePruefsumme:X4}, RXT {auswertung.AuswertungPruefsumme:X4}; keine produktive RX-Umschaltung.";

        // The checksum is computed from the same values handed to the constructor and in the same
        // order that PruefeEreignis uses when it reads them back; adding a field means adding it
        // to both call lists and to BerechneEreignisPruefsumme.
        return new Fb2SchmalbandRxWavWiederanalyseEreignis(
            protokoll.ProtokollId,
            protokoll.AudioAufnahmeId,
            protokoll.AudioAufnahmePfad,
            protokoll.BerichtPruefsumme,
            pruefbericht.BerichtPruefsumme,
            protokoll.ProtokollPruefsumme,
            audioSamplePruefsumme,
            auswertung.Aufzeichnung.AufzeichnungPruefsumme,
            auswertung.AuswertungPruefsumme,
            auswertung.Aufzeichnung.SampleAnzahl,
            auswertung.ErwarteteRahmenSamples,
            auswertung.SampleAbweichung,
            berichtPruefsummeGleich,
            auswertung.IstAuswertbar,
            auswertung.IstFreigegeben,
            abweichungsstatus,
            meldung,
            naechsteAktion,
            BerechneEreignisPruefsumme(
                protokoll.ProtokollId,
                protokoll.AudioAufnahmeId,
                protokoll.AudioAufnahmePfad,
                protokoll.BerichtPruefsumme,
                pruefbericht.BerichtPruefsumme,
                protokoll.ProtokollPruefsumme,
                audioSamplePruefsumme,
                auswertung.Aufzeichnung.AufzeichnungPruefsumme,
                auswertung.AuswertungPruefsumme,
                auswertung.Aufzeichnung.SampleAnzahl,
                auswertung.ErwarteteRahmenSamples,
                auswertung.SampleAbweichung,
                berichtPruefsummeGleich,
                auswertung.IstAuswertbar,
                auswertung.IstFreigegeben,
                abweichungsstatus,
                meldung,
                naechsteAktion));
    }

    /// <summary>
    /// Checks an event by recomputing its checksum from its stored fields and testing a few range
    /// rules; null yields false instead of an exception.
    /// </summary>
    public static bool PruefeEreignis(Fb2SchmalbandRxWavWiederanalyseEreignis ereignis)
    {
        if (ereignis is null)
        {
            return false;
        }

        // The argument order here must match the order used in ErzeugeEreignis, otherwise every
        // genuine event would fail the comparison.
        var pruefsumme = BerechneEreignisPruefsumme(
            ereignis.ProtokollId,
            ereignis.AudioAufnahmeId,
            ereignis.AudioAufnahmePfad,
            ereignis.BerichtPruefsummeAlt,
            ereignis.BerichtPruefsummeAktuell,
            ereignis.ProtokollPruefsumme,
            ereignis.AudioSamplePruefsumme,
            ereignis.AufzeichnungPruefsumme,
            ereignis.AuswertungPruefsumme,
            ereignis.SampleAnzahl,
            ereignis.ErwarteteRahmenSamples,
            ereignis.SampleAbweichung,
            ereignis.BerichtPruefsummeGleich,
            ereignis.IstAuswertbar,
            ereignis.IstFreigegeben,
            ereignis.Abweichungsstatus,
            ereignis.Meldung,
            ereignis.NaechsteAktion);

        // Besides the checksum, the event needs a non-blank protocol id and deviation text, a
        // non-negative sample count and a positive expected frame length; an event with zero
        // expected samples fails even when its checksum matches.
        return !string.IsNullOrWhiteSpace(ereignis.ProtokollId)
            && !string.IsNullOrWhiteSpace(ereignis.Abweichungsstatus)
            && ereignis.SampleAnzahl >= 0
            && ereignis.ErwarteteRahmenSamples > 0
            && ereignis.EreignisPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Turns one event into a five-row summary: report checksum, audio checksums, test-evaluation
    /// checksum, sample length and overall status, each with reference, re-analysis value, short
    /// rating and note, plus its own checksum.
    /// </summary>
    public static Fb2SchmalbandRxWavWiederanalyseBilanz ErzeugeBilanz(
        Fb2SchmalbandRxWavWiederanalyseEreignis ereignis)
    {
        ArgumentNullException.ThrowIfNull(ereignis);

        var berichtsstatus = ereignis.BerichtPruefsummeGleich ? "gleich" : "abweichend";
        // The audio row counts as incomplete as soon as either the WAV checksum or the recording
        // checksum is zero; only when both are non-zero is it rated as bound.
        var audiostatus = ereignis.AudioSamplePruefsumme == 0 || ereignis.AufzeichnungPruefsumme == 0
            ? "unvollständig"
            : "gebunden";
        // An invalid test evaluation outranks the evaluable flag: a status containing RXT ungültig
        // is shown as invalid even if IstAuswertbar is true; otherwise the flag chooses between
        // evaluable and waiting.
        var auswertbarkeit = ereignis.Abweichungsstatus.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase)
            ? "ungültig"
            : ereignis.IstAuswertbar
                ? "auswertbar"
                : "wartet";
        // Any non-zero sample deviation, positive or negative, rates the length row as differing.
        var samplestatus = ereignis.SampleAbweichung == 0 ? "passend" : "abweichend";
        var freigabestatus = ereignis.IstFreigegeben ? "freigegeben" : "nur Diagnose";
        // The row texts are formatted with the current culture (N0 adds group separators, so 48000
        // may show as 48,000 or 48.000). The custom format +#;-#;0 prints 3 as +3, -2 as -2 and 0
        // as 0. Because the checksum covers these texts, the same event built under two cultures
        // gives two different balance checksums; verification reads back the stored text and is
        // unaffected.
        var zeilen = new List<Fb2SchmalbandRxWavWiederanalyseBilanzZeile>
        {
            new(
                "Bericht-CRC",
                ereignis.BerichtPruefsummeAlt.ToString("X4"),
                ereignis.BerichtPruefsummeAktuell.ToString("X4"),
                berichtsstatus,
                ereignis.BerichtPruefsummeGleich
                    ? "Alter Prüfbericht und aktueller Referenzbericht passen zusammen."
                    : "Alter Prüfbericht und aktueller Referenzbericht unterscheiden sich."),
            new(
                "Audio-CRC",
                $"WAV {ereignis.AudioSamplePruefsumme:X4}",
                $"Aufzeichnung {ereignis.AufzeichnungPruefsumme:X4}",
                audiostatus,
                "WAV-Prüfung und geladene Testaufzeichnung sind in derselben Bilanz gebunden."),
            new(
                "RXT-CRC",
                "Testauswertung",
                ereignis.AuswertungPruefsumme.ToString("X4"),
                auswertbarkeit,
                ereignis.IstAuswertbar
                    ? "Die kontrollierte RX-Testauswertung ist auswertbar."
                    : "Die kontrollierte RX-Testauswertung wartet noch auf eine vollständige Lage."),
            new(
                "Samplelänge",
                $"{ereignis.ErwarteteRahmenSamples:N0} erwartet",
                $"{ereignis.SampleAnzahl:N0} geladen",
                samplestatus,
                $"Abweichung {ereignis.SampleAbweichung:+#;-#;0} Sample(s)."),
            new(
                "Status",
                "Labor",
                ereignis.Abweichungsstatus,
                freigabestatus,
                "Die Wiederanalyse bleibt ohne produktive RX-Umschaltung und ohne FB2-TX.")
        };
        // The overall status joins the deviation text and the release text, for example
        // deckungsgleich; nur Diagnose. BewerteVergleichPrioritaet later searches this string, and
        // neither release text contains any of its phrases.
        var gesamtstatus = ereignis.Abweichungsstatus + "; " + freigabestatus;
        return new Fb2SchmalbandRxWavWiederanalyseBilanz(
            ereignis.ProtokollId,
            ereignis.AudioAufnahmeId,
            gesamtstatus,
            ereignis.NaechsteAktion,
            zeilen,
            BerechneBilanzPruefsumme(ereignis.ProtokollId, ereignis.AudioAufnahmeId, gesamtstatus, ereignis.NaechsteAktion, zeilen));
    }

    /// <summary>
    /// Checks a balance by recomputing its checksum over ids, status, next action and all rows in
    /// stored order.
    /// </summary>
    public static bool PruefeBilanz(Fb2SchmalbandRxWavWiederanalyseBilanz bilanz)
    {
        // A balance without rows is rejected before any checksum work; ErzeugeBilanz always
        // produces five rows.
        if (bilanz is null || bilanz.Zeilen.Count == 0)
        {
            return false;
        }

        var pruefsumme = BerechneBilanzPruefsumme(
            bilanz.ProtokollId,
            bilanz.AudioAufnahmeId,
            bilanz.Gesamtstatus,
            bilanz.NaechsteAktion,
            bilanz.Zeilen);
        // Reordering the rows changes the checksum, because BerechneBilanzPruefsumme writes them
        // one by one in list order.
        return !string.IsNullOrWhiteSpace(bilanz.ProtokollId)
            && !string.IsNullOrWhiteSpace(bilanz.Gesamtstatus)
            && bilanz.BilanzPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Wraps one balance as a timestamped comparison entry; the timestamp comes from the caller and
    /// is covered by the entry checksum.
    /// </summary>
    public static Fb2SchmalbandRxWavWiederanalyseVergleichEintrag ErzeugeVergleichEintrag(
        Fb2SchmalbandRxWavWiederanalyseBilanz bilanz,
        DateTimeOffset erstelltAm)
    {
        ArgumentNullException.ThrowIfNull(bilanz);

        // The priority is read from the balance status text alone; for example Bericht-CRC
        // abweichend, Samplelänge abweichend; nur Diagnose gives P2 Abweichung with rank 2 and
        // note Referenzabweichung.
        var prioritaet = BewerteVergleichPrioritaet(bilanz.Gesamtstatus);
        return new Fb2SchmalbandRxWavWiederanalyseVergleichEintrag(
            erstelltAm,
            bilanz.ProtokollId,
            bilanz.AudioAufnahmeId,
            prioritaet.Prioritaet,
            prioritaet.Rang,
            prioritaet.Auffaelligkeit,
            bilanz.Gesamtstatus,
            bilanz.NaechsteAktion,
            bilanz.BilanzPruefsumme,
            BerechneVergleichEintragPruefsumme(
                erstelltAm,
                bilanz.ProtokollId,
                bilanz.AudioAufnahmeId,
                prioritaet.Prioritaet,
                prioritaet.Rang,
                prioritaet.Auffaelligkeit,
                bilanz.Gesamtstatus,
                bilanz.NaechsteAktion,
                bilanz.BilanzPruefsumme));
    }

    /// <summary>
    /// Builds the ranked comparison from any number of entries, keeping at most twelve, and counts
    /// them by rank for a summary line.
    /// </summary>
    public static Fb2SchmalbandRxWavWiederanalyseVergleich ErzeugeVergleich(
        IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege)
    {
        ArgumentNullException.ThrowIfNull(eintraege);

        // Entries that fail PruefeVergleichEintrag are dropped without notice. The rest are
        // ordered by rank (1 most severe), newer first within a rank, and cut to twelve, so with
        // thirteen P1 entries no P4 entry survives.
        var sortierteEintraege = eintraege
            .Where(PruefeVergleichEintrag)
            .OrderBy(eintrag => eintrag.Rang)
            .ThenByDescending(eintrag => eintrag.ErstelltAm)
            .Take(12)
            .ToList();
        // The four counters partition the kept entries: ranks 1, 2 and 3 each count exactly, and
        // every rank of 4 or more lands in the last counter.
        var p1 = sortierteEintraege.Count(eintrag => eintrag.Rang == 1);
        var p2 = sortierteEintraege.Count(eintrag => eintrag.Rang == 2);
        var p3 = sortierteEintraege.Count(eintrag => eintrag.Rang == 3);
        var p4 = sortierteEintraege.Count(eintrag => eintrag.Rang >= 4);
        // With an empty list the status is a fixed sentence and all counters are zero; the status
        // text is part of the comparison checksum.
        var gesamtstatus = sortierteEintraege.Count == 0
            ? "Noch keine WAV-Wiederanalyse-Bilanz im Vergleich."
            : $"{sortierteEintraege.Count} Bilanz(en): {p1} kritisch, {p2} abweichend, {p3} wartend, {p4} unauffällig.";
        return new Fb2SchmalbandRxWavWiederanalyseVergleich(
            gesamtstatus,
            sortierteEintraege.Count,
            p1,
            p2,
            p3,
            p4,
            sortierteEintraege,
            BerechneVergleichPruefsumme(gesamtstatus, sortierteEintraege));
    }

    /// <summary>
    /// Returns the comparison entries that match a named filter, optionally tied to one protocol
    /// id.
    /// </summary>
    public static IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> FiltereVergleichEintraege(
        IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege,
        string filter,
        string? protokollId = null)
    {
        ArgumentNullException.ThrowIfNull(eintraege);

        // A blank or null filter becomes Alle; other text is only trimmed, so the later match is
        // still case-sensitive.
        var normalisierterFilter = string.IsNullOrWhiteSpace(filter) ? "Alle" : filter.Trim();
        // Filtering runs on the output of ErzeugeVergleich, so it sees only valid entries and only
        // the twelve that ranking keeps; a matching entry outside that set is not returned.
        var vergleich = ErzeugeVergleich(eintraege);
        return vergleich.Eintraege
            .Where(eintrag => PasstVergleichFilter(eintrag, normalisierterFilter, protokollId))
            .ToArray();
    }

    /// <summary>
    /// Finds the comparison entry for one protocol id, ignoring case, within the ranked comparison.
    /// </summary>
    public static Fb2SchmalbandRxWavWiederanalyseVergleichEintrag? FindeVergleichEintragZuProtokoll(
        IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege,
        string protokollId)
    {
        ArgumentNullException.ThrowIfNull(eintraege);

        // A blank id yields null without building the comparison; a null entry list still throws
        // first.
        if (string.IsNullOrWhiteSpace(protokollId))
        {
            return null;
        }

        // When several entries share the id, the first in ranked order wins, which is the most
        // severe and, within equal rank, the newest.
        return ErzeugeVergleich(eintraege)
            .Eintraege
            .FirstOrDefault(eintrag => eintrag.ProtokollId.Equals(
                protokollId,
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds a report history with one row per protocol id and attaches, where present, the
    /// matching comparison entry from the ranked comparison.
    /// </summary>
    public static IReadOnlyList<Fb2SchmalbandRxWavPruefberichtHistorieEintrag> ErzeugePruefberichtHistorie(
        IEnumerable<Fb2SchmalbandRxWavPruefberichtReferenz> pruefberichte,
        IEnumerable<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> vergleichEintraege,
        int maximaleAnzahl = 12)
    {
        ArgumentNullException.ThrowIfNull(pruefberichte);
        ArgumentNullException.ThrowIfNull(vergleichEintraege);

        // The comparison is built once and reused for every report, so each lookup below sees the
        // same twelve ranked entries.
        var vergleich = ErzeugeVergleich(vergleichEintraege);
        // Reports with blank ids are dropped, ids are grouped ignoring case and only the newest
        // report per id is kept, then the survivors are sorted newest first and cut. For reports A
        // at t1, a at t3 and B at t2 the result is a then B. A limit of zero or less still keeps
        // one row.
        return pruefberichte
            .Where(pruefbericht => !string.IsNullOrWhiteSpace(pruefbericht.ProtokollId))
            .GroupBy(pruefbericht => pruefbericht.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Select(gruppe => gruppe.OrderByDescending(pruefbericht => pruefbericht.ErstelltAm).First())
            .OrderByDescending(pruefbericht => pruefbericht.ErstelltAm)
            .Take(Math.Max(1, maximaleAnzahl))
            .Select(pruefbericht =>
            {
                // The match ignores case; a report whose comparison entry was cut from the twelve,
                // or never existed, takes the branch without re-analysis below.
                var eintrag = vergleich.Eintraege.FirstOrDefault(entry => entry.ProtokollId.Equals(
                    pruefbericht.ProtokollId,
                    StringComparison.OrdinalIgnoreCase));
                // With a match, the history row takes priority, note, status, balance checksum and
                // next action from the comparison entry and marks the re-analysis flag true.
                if (eintrag is not null)
                {
                    return new Fb2SchmalbandRxWavPruefberichtHistorieEintrag(
                        pruefbericht.ErstelltAm,
                        pruefbericht.ProtokollId,
                        pruefbericht.ProfilKurzname,
                        pruefbericht.AudioAufnahmeId,
                        pruefbericht.PruefberichtStatus,
                        pruefbericht.ProtokollPruefsumme,
                        pruefbericht.PruefberichtGueltig,
                        true,
                        eintrag.Prioritaet,
                        eintrag.Auffaelligkeit,
                        eintrag.Gesamtstatus,
                        eintrag.BilanzPruefsumme,
                        eintrag.NaechsteAktion,
                        pruefbericht.FeldserienKennung,
                        pruefbericht.Gegenstation,
                        pruefbericht.Testort,
                        pruefbericht.Frequenz,
                        pruefbericht.Betriebsart);
                }

                // Without a match, fixed placeholder texts are used and the balance checksum is
                // null; BewerteRxEntscheidung rates such a row as Offen because the re-analysis
                // flag is false.
                return new Fb2SchmalbandRxWavPruefberichtHistorieEintrag(
                    pruefbericht.ErstelltAm,
                    pruefbericht.ProtokollId,
                    pruefbericht.ProfilKurzname,
                    pruefbericht.AudioAufnahmeId,
                    pruefbericht.PruefberichtStatus,
                    pruefbericht.ProtokollPruefsumme,
                    pruefbericht.PruefberichtGueltig,
                    false,
                    "ohne Wiederanalyse",
                    "nicht geprüft",
                    "Für diesen Prüfbericht liegt noch keine WAV-Wiederanalyse im Vergleichsverlauf.",
                    null,
                    "WAV wiederanalysieren, falls eine geprüfte WAV-Datei vorhanden ist.",
                    pruefbericht.FeldserienKennung,
                    pruefbericht.Gegenstation,
                    pruefbericht.Testort,
                    pruefbericht.Frequenz,
                    pruefbericht.Betriebsart);
            })
            .ToArray();
    }

    /// <summary>
    /// Rates each history row as a decision stage with a stability score, then derives counts, a
    /// stability trend and per-field-series balances, and seals all of it with one checksum.
    /// </summary>
    public static Fb2SchmalbandRxWavRxEntscheidung ErzeugeRxEntscheidung(
        IEnumerable<Fb2SchmalbandRxWavPruefberichtHistorieEintrag> historie,
        int maximaleAnzahl = 12)
    {
        ArgumentNullException.ThrowIfNull(historie);

        // Rows with blank protocol ids are skipped before the newest timestamp is taken, so they
        // cannot affect age penalties.
        var historieEintraege = historie
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.ProtokollId))
            .ToList();
        // The newest timestamp is taken over all usable rows before the cut to maximaleAnzahl, so
        // age penalties are measured against the whole history. MinValue marks an empty history.
        var neuesterZeitpunkt = historieEintraege.Count == 0
            ? DateTimeOffset.MinValue
            : historieEintraege.Max(eintrag => eintrag.ErstelltAm);
        // For each row: rate the stage, score stability against the newest timestamp, assign a
        // field series (explicit or derived), and replace blank field details with fixed fallbacks
        // so the entry verifier's non-blank checks hold.
        var eintraege = historieEintraege
            .Select(eintrag =>
            {
                var entscheidung = BewerteRxEntscheidung(eintrag);
                var stabilitaet = BewerteRxStabilitaet(eintrag, entscheidung.Stufe, neuesterZeitpunkt);
                var feldserienZuordnung = ErzeugeRxFeldserienZuordnung(eintrag);
                var feldserie = feldserienZuordnung.Kennung;
                var feldserieIstEchteFeldserie = feldserienZuordnung.IstEchteFeldserie;
                var gegenstation = NormalisiereRxFeldinfo(eintrag.Gegenstation, "unbekannt");
                var testort = NormalisiereRxFeldinfo(eintrag.Testort, "nicht erfasst");
                var frequenz = NormalisiereRxFeldinfo(eintrag.Frequenz, "unbekannt");
                var betriebsart = NormalisiereRxFeldinfo(eintrag.Betriebsart, "unbekannt");
                // The anonymous wrapper keeps ErstelltAm next to the entry because the entry
                // constructor receives no timestamp and the sort below needs one. Productive
                // release is passed as false here and in the checksum, matching what
                // PruefeRxEntscheidungEintrag requires.
                return new
                {
                    eintrag.ErstelltAm,
                    Entscheidung = new Fb2SchmalbandRxWavRxEntscheidungEintrag(
                        entscheidung.Stufe,
                        entscheidung.Rang,
                        eintrag.ProtokollId,
                        eintrag.ProfilKurzname,
                        feldserie,
                        feldserieIstEchteFeldserie,
                        gegenstation,
                        testort,
                        frequenz,
                        betriebsart,
                        eintrag.VergleichPrioritaet,
                        entscheidung.Kriterium,
                        entscheidung.Empfehlung,
                        entscheidung.FeldtestUrsache,
                        entscheidung.FeldtestBeobachtung,
                        entscheidung.FeldtestMassnahme,
                        entscheidung.FeldtestErgebnis,
                        stabilitaet.Prozent,
                        stabilitaet.Stufe,
                        stabilitaet.Begruendung,
                        false,
                        eintrag.BilanzPruefsumme,
                        BerechneRxEntscheidungEintragPruefsumme(
                            entscheidung.Stufe,
                            entscheidung.Rang,
                            eintrag.ProtokollId,
                            eintrag.ProfilKurzname,
                            feldserie,
                            feldserieIstEchteFeldserie,
                            gegenstation,
                            testort,
                            frequenz,
                            betriebsart,
                            eintrag.VergleichPrioritaet,
                            entscheidung.Kriterium,
                            entscheidung.Empfehlung,
                            entscheidung.FeldtestUrsache,
                            entscheidung.FeldtestBeobachtung,
                            entscheidung.FeldtestMassnahme,
                            entscheidung.FeldtestErgebnis,
                            stabilitaet.Prozent,
                            stabilitaet.Stufe,
                            stabilitaet.Begruendung,
                            false,
                            eintrag.BilanzPruefsumme))
                };
            })
            .OrderBy(eintrag => eintrag.Entscheidung.Rang)
            .ThenByDescending(eintrag => eintrag.ErstelltAm)
            .Take(Math.Max(1, maximaleAnzahl))
            .Select(eintrag => eintrag.Entscheidung)
            .ToList();

        // These counts compare against the exact stage literals returned by BewerteRxEntscheidung
        // and are taken after the cut, so they describe only the kept entries; renaming a stage in
        // one place breaks both the counts and PruefeRxEntscheidung.
        var technischeSperren = eintraege.Count(eintrag => eintrag.Stufe == "Technische Sperre");
        var laborHinweise = eintraege.Count(eintrag => eintrag.Stufe == "Laborhinweis");
        var freigabeKandidaten = eintraege.Count(eintrag => eintrag.Stufe == "Freigabekandidat");
        var offen = eintraege.Count(eintrag => eintrag.Stufe == "Offen");
        // The stability summary and the field-series balances are computed from the kept entries;
        // PruefeRxEntscheidung repeats the same two calls, so both must stay deterministic.
        var stabilitaetsVerlauf = ErzeugeRxStabilitaetsVerlauf(
            eintraege,
            technischeSperren,
            laborHinweise,
            offen);
        var feldserienBilanzen = ErzeugeRxFeldserienBilanzen(eintraege);
        // The summary sentence includes the number of stable candidates from the stability summary
        // and always ends by stating that productive release stays locked.
        var gesamtstatus = eintraege.Count == 0
            ? "Noch keine Prüfbericht-Historie für RX-Entscheidungskriterien vorhanden."
            : $"{eintraege.Count} Entscheidung(en): {technischeSperren} technische Sperre(n), {laborHinweise} Laborhinweis(e), {freigabeKandidaten} Freigabekandidat(en), {stabilitaetsVerlauf.StabileKandidaten} stabil, {offen} offen, {feldserienBilanzen.Count} Feldserienbilanz(en); produktive RX-Freigabe bleibt gesperrt.";
        // The decision checksum covers the status text, the summary checksum and the child
        // checksums of balances and entries, in their list order.
        return new Fb2SchmalbandRxWavRxEntscheidung(
            gesamtstatus,
            eintraege.Count,
            technischeSperren,
            laborHinweise,
            freigabeKandidaten,
            offen,
            stabilitaetsVerlauf,
            feldserienBilanzen,
            eintraege,
            BerechneRxEntscheidungPruefsumme(
                gesamtstatus,
                stabilitaetsVerlauf,
                feldserienBilanzen,
                eintraege));
    }

    /// <summary>
    /// Checks one comparison entry by recomputing its checksum; it also serves as the filter in
    /// ErzeugeVergleich.
    /// </summary>
    public static bool PruefeVergleichEintrag(Fb2SchmalbandRxWavWiederanalyseVergleichEintrag eintrag)
    {
        if (eintrag is null)
        {
            return false;
        }

        var pruefsumme = BerechneVergleichEintragPruefsumme(
            eintrag.ErstelltAm,
            eintrag.ProtokollId,
            eintrag.AudioAufnahmeId,
            eintrag.Prioritaet,
            eintrag.Rang,
            eintrag.Auffaelligkeit,
            eintrag.Gesamtstatus,
            eintrag.NaechsteAktion,
            eintrag.BilanzPruefsumme);
        // A blank protocol id or a rank of zero or less fails even with a matching checksum.
        return !string.IsNullOrWhiteSpace(eintrag.ProtokollId)
            && eintrag.Rang > 0
            && eintrag.EintragPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Checks one decision entry: checksum, required texts, percentage range, positive rank and a
    /// false productive-release flag.
    /// </summary>
    public static bool PruefeRxEntscheidungEintrag(Fb2SchmalbandRxWavRxEntscheidungEintrag eintrag)
    {
        if (eintrag is null)
        {
            return false;
        }

        var pruefsumme = BerechneRxEntscheidungEintragPruefsumme(
            eintrag.Stufe,
            eintrag.Rang,
            eintrag.ProtokollId,
            eintrag.ProfilKurzname,
            eintrag.FeldserienKennung,
            eintrag.IstEchteFeldserie,
            eintrag.Gegenstation,
            eintrag.Testort,
            eintrag.Frequenz,
            eintrag.Betriebsart,
            eintrag.Prioritaet,
            eintrag.Kriterium,
            eintrag.Empfehlung,
            eintrag.FeldtestUrsache,
            eintrag.FeldtestBeobachtung,
            eintrag.FeldtestMassnahme,
            eintrag.FeldtestErgebnis,
            eintrag.StabilitaetProzent,
            eintrag.Stabilitaetsstufe,
            eintrag.StabilitaetsBegruendung,
            eintrag.ProduktiveFreigabe,
            eintrag.BilanzPruefsumme);
        // The stability percentage must lie in 0 to 100, and any entry with productive release
        // true is rejected, so a decision can never carry a release even with a correct checksum.
        return !string.IsNullOrWhiteSpace(eintrag.Stufe)
            && !string.IsNullOrWhiteSpace(eintrag.ProtokollId)
            && !string.IsNullOrWhiteSpace(eintrag.FeldserienKennung)
            && !string.IsNullOrWhiteSpace(eintrag.Gegenstation)
            && !string.IsNullOrWhiteSpace(eintrag.Testort)
            && !string.IsNullOrWhiteSpace(eintrag.Frequenz)
            && !string.IsNullOrWhiteSpace(eintrag.Betriebsart)
            && !string.IsNullOrWhiteSpace(eintrag.FeldtestUrsache)
            && !string.IsNullOrWhiteSpace(eintrag.FeldtestMassnahme)
            && !string.IsNullOrWhiteSpace(eintrag.FeldtestErgebnis)
            && eintrag.StabilitaetProzent is >= 0 and <= 100
            && !string.IsNullOrWhiteSpace(eintrag.Stabilitaetsstufe)
            && !string.IsNullOrWhiteSpace(eintrag.StabilitaetsBegruendung)
            && eintrag.Rang > 0
            && !eintrag.ProduktiveFreigabe
            && eintrag.EintragPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Checks one field-series balance by recomputing its checksum over all of its fields and
    /// testing counts and ranges.
    /// </summary>
    public static bool PruefeRxFeldserienBilanz(Fb2SchmalbandRxWavRxFeldserienBilanz bilanz)
    {
        if (bilanz is null)
        {
            return false;
        }

        var pruefsumme = BerechneRxFeldserienBilanzPruefsumme(
            bilanz.FeldserienKennung,
            bilanz.IstEchteFeldserie,
            bilanz.Gegenstationen,
            bilanz.Testorte,
            bilanz.Frequenzen,
            bilanz.Betriebsarten,
            bilanz.GegenstationenAnzahl,
            bilanz.TestorteAnzahl,
            bilanz.FrequenzenAnzahl,
            bilanz.BetriebsartenAnzahl,
            bilanz.HatGemischteFelddaten,
            bilanz.FelddatenStatus,
            bilanz.FelddatenWarnung,
            bilanz.BetroffenePruefberichte,
            bilanz.BetroffeneEntscheidungen,
            bilanz.FelddatenUrsachen,
            bilanz.Gesamt,
            bilanz.Stabil,
            bilanz.Brauchbar,
            bilanz.Kritisch,
            bilanz.Offen,
            bilanz.Gesperrt,
            bilanz.HoechsteStabilitaetProzent,
            bilanz.DurchschnittStabilitaetProzent,
            bilanz.Gesamtstatus,
            bilanz.Empfehlung);
        // Each distinct-value count must be positive; ErmittleRxFeldinfos reports at least 1 even
        // for an empty group, so freshly built balances always pass this part.
        return !string.IsNullOrWhiteSpace(bilanz.FeldserienKennung)
            && !string.IsNullOrWhiteSpace(bilanz.Gegenstationen)
            && !string.IsNullOrWhiteSpace(bilanz.Testorte)
            && !string.IsNullOrWhiteSpace(bilanz.Frequenzen)
            && !string.IsNullOrWhiteSpace(bilanz.Betriebsarten)
            && bilanz.GegenstationenAnzahl > 0
            && bilanz.TestorteAnzahl > 0
            && bilanz.FrequenzenAnzahl > 0
            && bilanz.BetriebsartenAnzahl > 0
            && !string.IsNullOrWhiteSpace(bilanz.FelddatenStatus)
            && !string.IsNullOrWhiteSpace(bilanz.FelddatenWarnung)
            && !string.IsNullOrWhiteSpace(bilanz.BetroffenePruefberichte)
            && !string.IsNullOrWhiteSpace(bilanz.BetroffeneEntscheidungen)
            && !string.IsNullOrWhiteSpace(bilanz.FelddatenUrsachen)
            && bilanz.Gesamt > 0
            && bilanz.Stabil >= 0
            && bilanz.Brauchbar >= 0
            && bilanz.Kritisch >= 0
            && bilanz.Offen >= 0
            && bilanz.Gesperrt >= 0
            && bilanz.HoechsteStabilitaetProzent is >= 0 and <= 100
            && bilanz.DurchschnittStabilitaetProzent is >= 0 and <= 100
            && !string.IsNullOrWhiteSpace(bilanz.Gesamtstatus)
            && !string.IsNullOrWhiteSpace(bilanz.Empfehlung)
            && bilanz.BilanzPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Checks a comparison: the stored count must equal the list length, every entry must pass its
    /// own check, and the combined checksum must match.
    /// </summary>
    public static bool PruefeVergleich(Fb2SchmalbandRxWavWiederanalyseVergleich vergleich)
    {
        if (vergleich is null)
        {
            return false;
        }

        // The combined checksum is built from entry checksums, so an entry altered together with
        // its own checksum is still caught here.
        var pruefsumme = BerechneVergleichPruefsumme(vergleich.Gesamtstatus, vergleich.Eintraege);
        return vergleich.Anzahl == vergleich.Eintraege.Count
            && vergleich.Eintraege.All(PruefeVergleichEintrag)
            && vergleich.VergleichPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Checks a whole decision by rebuilding its derived parts from the stored entries and
    /// comparing them, in addition to the checksums; null parts make it false.
    /// </summary>
    public static bool PruefeRxEntscheidung(Fb2SchmalbandRxWavRxEntscheidung entscheidung)
    {
        if (entscheidung is null || entscheidung.StabilitaetsVerlauf is null || entscheidung.FeldserienBilanzen is null || entscheidung.Eintraege is null)
        {
            return false;
        }

        // The stability summary is rebuilt from the stored entries and stored counters; if a
        // counter is wrong, the counter checks below fail even when the rebuilt summary happens to
        // match.
        var stabilitaetsVerlauf = ErzeugeRxStabilitaetsVerlauf(
            entscheidung.Eintraege,
            entscheidung.TechnischeSperren,
            entscheidung.LaborHinweise,
            entscheidung.Offen);
        // Field-series balances are rebuilt from the stored entries and compared element by
        // element with SequenceEqual, so their order matters as well as their contents.
        var erwarteteFeldserienBilanzen = ErzeugeRxFeldserienBilanzen(entscheidung.Eintraege);
        // The checksum is recomputed from the stored summary and balances, not the rebuilt ones;
        // agreement between stored and rebuilt parts is enforced by the equality checks below.
        var pruefsumme = BerechneRxEntscheidungPruefsumme(
            entscheidung.Gesamtstatus,
            entscheidung.StabilitaetsVerlauf,
            entscheidung.FeldserienBilanzen,
            entscheidung.Eintraege);
        // Each stage counter is recounted from the entries with the same literals used when
        // building; the summary must be equal by its type's == operator.
        return entscheidung.Anzahl == entscheidung.Eintraege.Count
            && entscheidung.TechnischeSperren == entscheidung.Eintraege.Count(eintrag => eintrag.Stufe == "Technische Sperre")
            && entscheidung.LaborHinweise == entscheidung.Eintraege.Count(eintrag => eintrag.Stufe == "Laborhinweis")
            && entscheidung.FreigabeKandidaten == entscheidung.Eintraege.Count(eintrag => eintrag.Stufe == "Freigabekandidat")
            && entscheidung.Offen == entscheidung.Eintraege.Count(eintrag => eintrag.Stufe == "Offen")
            && entscheidung.StabilitaetsVerlauf == stabilitaetsVerlauf
            && entscheidung.FeldserienBilanzen.SequenceEqual(erwarteteFeldserienBilanzen)
            && entscheidung.FeldserienBilanzen.All(PruefeRxFeldserienBilanz)
            && entscheidung.Eintraege.All(PruefeRxEntscheidungEintrag)
            && entscheidung.EntscheidungsPruefsumme == pruefsumme;
    }

    /// <summary>
    /// Maps one history row to a decision stage with rank, criterion, recommendation and four
    /// field-test texts. The checks run in severity order and the first match wins, so a row that
    /// is both P1 and deckungsgleich is a technical lock.
    /// </summary>
    private static (
        string Stufe,
        int Rang,
        string Kriterium,
        string Empfehlung,
        string FeldtestUrsache,
        string FeldtestBeobachtung,
        string FeldtestMassnahme,
        string FeldtestErgebnis)
        BewerteRxEntscheidung(Fb2SchmalbandRxWavPruefberichtHistorieEintrag eintrag)
    {
        // Without a re-analysis the row is Offen with rank 4, whatever its placeholder priority
        // text says.
        if (!eintrag.HatWiederanalyse)
        {
            return (
                "Offen",
                4,
                "keine WAV-Wiederanalyse",
                "WAV wiederanalysieren; keine produktive RX-Freigabe.",
                "Prüfbericht ohne Wiederanalyse",
                "Noch kein auswertbarer WAV-RX-Laborlauf zu diesem Prüfbericht.",
                "Geprüfte WAV-Datei wiederanalysieren oder Feldaufnahme erfassen.",
                "offen");
        }

        // Rank 1 is chosen by a P1 prefix, a technische Sperre note, or an invalid RXT or protocol
        // checksum in the status; for example P1 kritisch with status RXT ungültig; nur Diagnose.
        if (eintrag.VergleichPrioritaet.StartsWith("P1", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichAuffaelligkeit.Contains("technische Sperre", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("Protokoll-CRC ungültig", StringComparison.OrdinalIgnoreCase))
        {
            return (
                "Technische Sperre",
                1,
                string.IsNullOrWhiteSpace(eintrag.VergleichAuffaelligkeit) ? "kritische RX-Abweichung" : eintrag.VergleichAuffaelligkeit,
                "Technische Sperre prüfen; keine produktive RX-Freigabe.",
                "kritische RX-Abweichung",
                string.IsNullOrWhiteSpace(eintrag.VergleichStatus) ? "RXT oder Protokoll-CRC meldet eine kritische Lage." : eintrag.VergleichStatus,
                "WAV, Prüfbericht, RXT-Referenz und Audio-/Geräteeinstellung prüfen.",
                "gesperrt");
        }

        // Rank 2 covers P2 and P3 as well as reference deviations and waiting cases. The test CRC
        // abweichend also matches Bericht-CRC abweichend, so a differing report checksum never
        // reaches the candidate branch.
        if (eintrag.VergleichPrioritaet.StartsWith("P2", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichPrioritaet.StartsWith("P3", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichAuffaelligkeit.Contains("Referenzabweichung", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichAuffaelligkeit.Contains("Wartefall", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("CRC abweichend", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("Samplelänge abweichend", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("wartet", StringComparison.OrdinalIgnoreCase))
        {
            return (
                "Laborhinweis",
                2,
                string.IsNullOrWhiteSpace(eintrag.VergleichAuffaelligkeit) ? "RX-Laborlage prüfen" : eintrag.VergleichAuffaelligkeit,
                "Referenzabweichung oder Wartefall prüfen; keine produktive RX-Freigabe.",
                "Referenzabweichung oder Wartefall",
                string.IsNullOrWhiteSpace(eintrag.VergleichStatus) ? "Laborlage ist noch nicht stabil genug für eine Freigabekandidatur." : eintrag.VergleichStatus,
                "Referenzlage, Samplelänge und Wiederanalyse im Labor nachführen.",
                "prüfen");
        }

        // A row reaches Freigabekandidat only if none of the earlier tests matched, for example P4
        // OK, unauffällig, deckungsgleich; nur Diagnose; even then the recommendation says release
        // stays locked.
        if (eintrag.VergleichPrioritaet.StartsWith("P4", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichAuffaelligkeit.Contains("unauffällig", StringComparison.OrdinalIgnoreCase)
            || eintrag.VergleichStatus.Contains("deckungsgleich", StringComparison.OrdinalIgnoreCase))
        {
            return (
                "Freigabekandidat",
                3,
                "deckungsgleich im Laborverlauf",
                "Nur als Kandidat markieren; produktive RX-Freigabe bleibt gesperrt.",
                "deckungsgleiche Wiederanalyse",
                string.IsNullOrWhiteSpace(eintrag.VergleichStatus) ? "Laborvergleich ist unauffällig." : eintrag.VergleichStatus,
                "In Feldtestserie wiederholen und Stabilität getrennt bestätigen.",
                "Kandidat");
        }

        // Anything left, such as a priority text without a known prefix and no matching phrases,
        // is treated as a lab note with rank 2, not as a candidate.
        return (
            "Laborhinweis",
            2,
            string.IsNullOrWhiteSpace(eintrag.VergleichAuffaelligkeit) ? "unklare RX-Lage" : eintrag.VergleichAuffaelligkeit,
            "RX-Lage im Labor prüfen; keine produktive RX-Freigabe.",
            "unklare RX-Lage",
            string.IsNullOrWhiteSpace(eintrag.VergleichStatus) ? "Die Entscheidung passt in keine klare Laborstufe." : eintrag.VergleichStatus,
            "Zusätzliche Wiederanalyse oder neue Feldaufnahme erfassen.",
            "prüfen");
    }

    /// <summary>
    /// Scores stability from 0 to 95 percent. Non-candidate stages get fixed values; candidates
    /// start at 65, gain points for each positive feature and lose points with age relative to the
    /// newest history row.
    /// </summary>
    private static (int Prozent, string Stufe, string Begruendung) BewerteRxStabilitaet(
        Fb2SchmalbandRxWavPruefberichtHistorieEintrag eintrag,
        string entscheidungsStufe,
        DateTimeOffset neuesterZeitpunkt)
    {
        // Fixed scores 0, 15 and 35 are all below 75, so non-candidates can never count as usable
        // or stable in the summaries.
        if (entscheidungsStufe == "Technische Sperre")
        {
            return (0, "gesperrt", "Technische Sperre verhindert eine stabile RX-Bewertung.");
        }

        if (entscheidungsStufe == "Offen")
        {
            return (15, "offen", "Ohne WAV-Wiederanalyse ist keine stabile RX-Bewertung möglich.");
        }

        if (entscheidungsStufe == "Laborhinweis")
        {
            return (35, "prüfen", "Abweichung oder Wartefall verhindert eine Freigabestabilität.");
        }

        // For example a P4 candidate with status deckungsgleich, note unauffällig, a balance
        // checksum and a valid report, three days older than the newest row: 65 + 10 + 10 + 5 + 5
        // + 5 = 100, minus 3 gives 97, clamped to 95, rated stabil.
        var punkte = 65;
        var hinweise = new List<string>();
        if (eintrag.VergleichPrioritaet.StartsWith("P4", StringComparison.OrdinalIgnoreCase))
        {
            punkte += 10;
            hinweise.Add("P4-Laborpriorität");
        }

        if (eintrag.VergleichStatus.Contains("deckungsgleich", StringComparison.OrdinalIgnoreCase))
        {
            punkte += 10;
            hinweise.Add("deckungsgleicher Vergleich");
        }

        if (eintrag.VergleichAuffaelligkeit.Contains("unauffällig", StringComparison.OrdinalIgnoreCase))
        {
            punkte += 5;
            hinweise.Add("unauffällige Bilanz");
        }

        if (eintrag.BilanzPruefsumme is not null)
        {
            punkte += 5;
            hinweise.Add("CRC-gebunden");
        }

        if (eintrag.PruefberichtGueltig)
        {
            punkte += 5;
            hinweise.Add("gültiger Prüfbericht");
        }

        // The MinValue guard covers the empty-history marker; because the newest time is a
        // maximum, the age is never negative. The thresholds are strict: exactly 7 days costs 3
        // points, just over 7 costs 8, over 14 costs 15.
        if (neuesterZeitpunkt != DateTimeOffset.MinValue)
        {
            var alter = neuesterZeitpunkt - eintrag.ErstelltAm;
            if (alter.TotalDays > 14)
            {
                punkte -= 15;
                hinweise.Add("älter als zwei Wochen");
            }
            else if (alter.TotalDays > 7)
            {
                punkte -= 8;
                hinweise.Add("älter als eine Woche");
            }
            else if (alter.TotalDays > 2)
            {
                punkte -= 3;
                hinweise.Add("älter als zwei Tage");
            }
        }

        // The upper clamp caps the score at 95, so 100 is never reached; the lowest candidate
        // score is 65 minus 15 = 50, so the lower bound does not trigger for candidates.
        punkte = Math.Clamp(punkte, 0, 95);
        // Bands: 90 to 95 stabil, 75 to 89 brauchbar, 60 to 74 vorläufig, below 60 niedrig; a
        // 20-day-old candidate with every bonus ends at 85, brauchbar.
        var stufe = punkte >= 90 ? "stabil" : punkte >= 75 ? "brauchbar" : punkte >= 60 ? "vorläufig" : "niedrig";
        // The reason text lists the features that applied, including age penalties, and always
        // ends with the note that a field-test series is still required.
        var begruendung = hinweise.Count == 0
            ? "Freigabekandidat ohne zusätzliche Stabilitätsmerkmale; Feldtestserie bleibt erforderlich."
            : string.Join("; ", hinweise) + "; Feldtestserie bleibt erforderlich.";
        return (punkte, stufe, begruendung);
    }

    /// <summary>
    /// Summarises only the release candidates: how many are usable or stable, how they spread over
    /// field series, the leading series and profile, and a trend with recommendation, sealed by a
    /// checksum.
    /// </summary>
    private static Fb2SchmalbandRxWavRxStabilitaetsVerlauf ErzeugeRxStabilitaetsVerlauf(
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege,
        int technischeSperren,
        int laborHinweise,
        int offen)
    {
        // Stable (at least 90) is a subset of usable (at least 75), so the usable count always
        // includes the stable ones.
        var kandidaten = eintraege.Where(eintrag => eintrag.Stufe == "Freigabekandidat").ToList();
        var stabileKandidaten = kandidaten.Count(eintrag => eintrag.StabilitaetProzent >= 90);
        var brauchbareKandidaten = kandidaten.Count(eintrag => eintrag.StabilitaetProzent >= 75);
        var feldserienGruppen = kandidaten
            .GroupBy(eintrag => eintrag.FeldserienKennung, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var feldserien = feldserienGruppen.Count;
        // A field series counts as repeatedly stable when at least two of its candidates reach 90
        // percent; this drives the strongest trend in BewerteRxStabilitaetsTrend.
        var mehrfachStabileFeldserien = feldserienGruppen.Count(gruppe => gruppe.Count(eintrag => eintrag.StabilitaetProzent >= 90) >= 2);
        var hoechsteStabilitaetProzent = kandidaten.Count == 0 ? 0 : kandidaten.Max(eintrag => eintrag.StabilitaetProzent);
        // The average is rounded half away from zero, so candidates at 95 and 80 give 87.5 and
        // then 88; with no candidates both figures are 0.
        var durchschnittStabilitaetProzent = kandidaten.Count == 0
            ? 0
            : (int)Math.Round(kandidaten.Average(eintrag => eintrag.StabilitaetProzent), MidpointRounding.AwayFromZero);
        // The leading series must contain at least one usable candidate; ties go to more stable
        // entries, then higher average, then ordinal key order, and no qualifying series gives -.
        var fuehrendeFeldserie = feldserienGruppen
            .Where(gruppe => gruppe.Any(eintrag => eintrag.StabilitaetProzent >= 75))
            .OrderByDescending(gruppe => gruppe.Count(eintrag => eintrag.StabilitaetProzent >= 90))
            .ThenByDescending(gruppe => gruppe.Average(eintrag => eintrag.StabilitaetProzent))
            .ThenBy(gruppe => gruppe.Key, StringComparer.Ordinal)
            .Select(gruppe => gruppe.Key)
            .FirstOrDefault() ?? "-";
        // The leading profile uses only usable candidates, grouped by trimmed short name ignoring
        // case, with blank names grouped as unbekannt, and the same tie-break order as the leading
        // series.
        var fuehrendesProfil = kandidaten
            .Where(eintrag => eintrag.StabilitaetProzent >= 75)
            .GroupBy(
                eintrag => string.IsNullOrWhiteSpace(eintrag.ProfilKurzname) ? "unbekannt" : eintrag.ProfilKurzname.Trim(),
                StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(gruppe => gruppe.Count(eintrag => eintrag.StabilitaetProzent >= 90))
            .ThenByDescending(gruppe => gruppe.Average(eintrag => eintrag.StabilitaetProzent))
            .ThenBy(gruppe => gruppe.Key, StringComparer.Ordinal)
            .Select(gruppe => gruppe.Key)
            .FirstOrDefault() ?? "-";
        // The trend uses the overall stage counts as well as the candidate figures, so technical
        // locks and open rows can decide it when no candidates exist.
        var (trend, empfehlung) = BewerteRxStabilitaetsTrend(
            eintraege.Count,
            technischeSperren,
            laborHinweise,
            offen,
            kandidaten.Count,
            stabileKandidaten,
            brauchbareKandidaten,
            mehrfachStabileFeldserien);

        return new Fb2SchmalbandRxWavRxStabilitaetsVerlauf(
            kandidaten.Count,
            stabileKandidaten,
            brauchbareKandidaten,
            feldserien,
            mehrfachStabileFeldserien,
            hoechsteStabilitaetProzent,
            durchschnittStabilitaetProzent,
            fuehrendeFeldserie,
            fuehrendesProfil,
            trend,
            empfehlung,
            BerechneRxStabilitaetsVerlaufPruefsumme(
                kandidaten.Count,
                stabileKandidaten,
                brauchbareKandidaten,
                feldserien,
                mehrfachStabileFeldserien,
                hoechsteStabilitaetProzent,
                durchschnittStabilitaetProzent,
                fuehrendeFeldserie,
                fuehrendesProfil,
                trend,
                empfehlung));
    }

    /// <summary>
    /// Builds one balance per field series over all decision entries, not only candidates, listing
    /// field details, affected reports and decisions, stage counts and a verdict, each with its own
    /// checksum.
    /// </summary>
    private static IReadOnlyList<Fb2SchmalbandRxWavRxFeldserienBilanz> ErzeugeRxFeldserienBilanzen(
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege)
    {
        // Series keys are grouped ignoring case, so SB-R:X/Y and sb-r:x/y form one balance.
        return eintraege
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag.FeldserienKennung))
            .GroupBy(eintrag => eintrag.FeldserienKennung, StringComparer.OrdinalIgnoreCase)
            .Select(gruppe =>
            {
                var gruppenEintraege = gruppe.ToList();
                // The displayed key is the spelling of the first entry in the group; input order
                // therefore decides the spelling, and the checksum covers it.
                var feldserienKennung = gruppenEintraege[0].FeldserienKennung;
                // One entry with an explicit series id is enough to mark the whole group as a real
                // series.
                var istEchteFeldserie = gruppenEintraege.Any(eintrag => eintrag.IstEchteFeldserie);
                // Each field dimension is reduced to its distinct values; a count above 1 in any
                // dimension marks the series as mixed, which drives the warning and the cause
                // list.
                var gegenstationFelder = ErmittleRxFeldinfos(gruppenEintraege.Select(eintrag => eintrag.Gegenstation), "unbekannt");
                var testortFelder = ErmittleRxFeldinfos(gruppenEintraege.Select(eintrag => eintrag.Testort), "nicht erfasst");
                var frequenzFelder = ErmittleRxFeldinfos(gruppenEintraege.Select(eintrag => eintrag.Frequenz), "unbekannt");
                var betriebsartFelder = ErmittleRxFeldinfos(gruppenEintraege.Select(eintrag => eintrag.Betriebsart), "unbekannt");
                var hatGemischteFelddaten = gegenstationFelder.Anzahl > 1
                    || testortFelder.Anzahl > 1
                    || frequenzFelder.Anzahl > 1
                    || betriebsartFelder.Anzahl > 1;
                var felddatenStatus = hatGemischteFelddaten ? "gemischt" : "einheitlich";
                var felddatenWarnung = ErzeugeRxFeldserienFelddatenWarnung(
                    gegenstationFelder.Anzahl,
                    testortFelder.Anzahl,
                    frequenzFelder.Anzahl,
                    betriebsartFelder.Anzahl);
                var betroffenePruefberichte = ErzeugeRxFeldserienPruefberichte(gruppenEintraege);
                var betroffeneEntscheidungen = ErzeugeRxFeldserienEntscheidungen(gruppenEintraege);
                var felddatenUrsachen = ErzeugeRxFeldserienFelddatenUrsachen(
                    gruppenEintraege,
                    gegenstationFelder.Anzahl > 1,
                    testortFelder.Anzahl > 1,
                    frequenzFelder.Anzahl > 1,
                    betriebsartFelder.Anzahl > 1);
                var gesamt = gruppenEintraege.Count;
                // Stable and usable counts also require the candidate stage, so stability scores
                // alone cannot raise them.
                var stabil = gruppenEintraege.Count(eintrag => eintrag.Stufe == "Freigabekandidat" && eintrag.StabilitaetProzent >= 90);
                var brauchbar = gruppenEintraege.Count(eintrag => eintrag.Stufe == "Freigabekandidat" && eintrag.StabilitaetProzent >= 75);
                // An entry counts as critical by a P1 prefix or the word kritisch in its cause or
                // criterion; every technical lock carries the cause kritische RX-Abweichung, so it
                // counts as both critical and locked.
                var kritisch = gruppenEintraege.Count(eintrag =>
                    eintrag.Prioritaet.StartsWith("P1", StringComparison.OrdinalIgnoreCase)
                    || eintrag.FeldtestUrsache.Contains("kritisch", StringComparison.OrdinalIgnoreCase)
                    || eintrag.Kriterium.Contains("kritisch", StringComparison.OrdinalIgnoreCase));
                var offen = gruppenEintraege.Count(eintrag => eintrag.Stufe == "Offen");
                // Locked covers the lock stage and any entry whose stability stage is gesperrt;
                // for entries from BewerteRxStabilitaet both occur together.
                var gesperrt = gruppenEintraege.Count(eintrag =>
                    eintrag.Stufe == "Technische Sperre"
                    || eintrag.Stabilitaetsstufe.Equals("gesperrt", StringComparison.OrdinalIgnoreCase));
                var hoechsteStabilitaetProzent = gruppenEintraege.Max(eintrag => eintrag.StabilitaetProzent);
                // Unlike the stability summary, this average includes non-candidates, so a 95
                // candidate next to a 0 lock gives 47.5 and then 48.
                var durchschnittStabilitaetProzent = (int)Math.Round(gruppenEintraege.Average(eintrag => eintrag.StabilitaetProzent), MidpointRounding.AwayFromZero);
                var (gesamtstatus, empfehlung) = BewerteRxFeldserienBilanz(
                    gesamt,
                    stabil,
                    brauchbar,
                    kritisch,
                    offen,
                    gesperrt,
                    istEchteFeldserie);
                return new Fb2SchmalbandRxWavRxFeldserienBilanz(
                    feldserienKennung,
                    istEchteFeldserie,
                    gegenstationFelder.Text,
                    testortFelder.Text,
                    frequenzFelder.Text,
                    betriebsartFelder.Text,
                    gegenstationFelder.Anzahl,
                    testortFelder.Anzahl,
                    frequenzFelder.Anzahl,
                    betriebsartFelder.Anzahl,
                    hatGemischteFelddaten,
                    felddatenStatus,
                    felddatenWarnung,
                    betroffenePruefberichte,
                    betroffeneEntscheidungen,
                    felddatenUrsachen,
                    gesamt,
                    stabil,
                    brauchbar,
                    kritisch,
                    offen,
                    gesperrt,
                    hoechsteStabilitaetProzent,
                    durchschnittStabilitaetProzent,
                    gesamtstatus,
                    empfehlung,
                    BerechneRxFeldserienBilanzPruefsumme(
                        feldserienKennung,
                        istEchteFeldserie,
                        gegenstationFelder.Text,
                        testortFelder.Text,
                        frequenzFelder.Text,
                        betriebsartFelder.Text,
                        gegenstationFelder.Anzahl,
                        testortFelder.Anzahl,
                        frequenzFelder.Anzahl,
                        betriebsartFelder.Anzahl,
                        hatGemischteFelddaten,
                        felddatenStatus,
                        felddatenWarnung,
                        betroffenePruefberichte,
                        betroffeneEntscheidungen,
                        felddatenUrsachen,
                        gesamt,
                        stabil,
                        brauchbar,
                        kritisch,
                        offen,
                        gesperrt,
                        hoechsteStabilitaetProzent,
                        durchschnittStabilitaetProzent,
                        gesamtstatus,
                        empfehlung));
            })
            .OrderByDescending(bilanz => bilanz.Stabil)
            .ThenByDescending(bilanz => bilanz.Brauchbar)
            .ThenBy(bilanz => bilanz.Gesperrt)
            .ThenBy(bilanz => bilanz.Kritisch)
            .ThenByDescending(bilanz => bilanz.HoechsteStabilitaetProzent)
            .ThenBy(bilanz => bilanz.FeldserienKennung, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Chooses a series verdict by fixed precedence: locked, critical, stable (two or more), single
    /// stable, usable (two or more), single usable, fully open, partly open, otherwise check.
    /// </summary>
    private static (string Gesamtstatus, string Empfehlung) BewerteRxFeldserienBilanz(
        int gesamt,
        int stabil,
        int brauchbar,
        int kritisch,
        int offen,
        int gesperrt,
        bool istEchteFeldserie)
    {
        var feldserientyp = istEchteFeldserie ? "echte Feldserie" : "abgeleitete Feldserie";
        // Any lock decides the verdict even when stable repetitions exist, so one locked entry
        // outweighs several stable ones.
        if (gesperrt > 0)
        {
            return ("gesperrt", $"{feldserientyp}: Sperren und kritische Prüfpunkte zuerst klären; keine produktive RX-Freigabe.");
        }

        if (kritisch > 0)
        {
            return ("kritisch", $"{feldserientyp}: kritische Hinweise prüfen und Feldaufnahme wiederholen.");
        }

        // Usable counts include stable ones, so these branches are reached only when nothing in
        // the series is stable; three usable but not stable entries give brauchbar.
        if (stabil >= 2)
        {
            return ("stabil", $"{feldserientyp}: stabile Wiederholungen dokumentieren und mit unabhängiger Gegenstation fortsetzen.");
        }

        if (stabil == 1)
        {
            return ("einzeln stabil", $"{feldserientyp}: mindestens eine weitere stabile Wiederholung erfassen.");
        }

        if (brauchbar >= 2)
        {
            return ("brauchbar", $"{feldserientyp}: brauchbare Wiederholungen gezielt auf stabile Deckungsgleichheit bringen.");
        }

        if (brauchbar == 1)
        {
            return ("einzeln brauchbar", $"{feldserientyp}: Wiederholung unter gleichen Feldbedingungen einplanen.");
        }

        // All entries open gives offen; one open row among lab notes gives teilweise offen.
        if (offen == gesamt)
        {
            return ("offen", $"{feldserientyp}: WAV-Wiederanalysen oder neue Feldaufnahme ergänzen.");
        }

        if (offen > 0)
        {
            return ("teilweise offen", $"{feldserientyp}: offene Prüfstände nachanalysieren und Serie vervollständigen.");
        }

        return ("prüfen", $"{feldserientyp}: Laborhinweise auswerten und Serie erneut bewerten.");
    }

    /// <summary>
    /// Picks the overall trend by fixed precedence; for example one lock together with one stable
    /// candidate skips the locked branch and, without a repeatedly stable series, ends at einzeln
    /// stabil.
    /// </summary>
    private static (string Trend, string Empfehlung) BewerteRxStabilitaetsTrend(
        int anzahl,
        int technischeSperren,
        int laborHinweise,
        int offen,
        int kandidaten,
        int stabileKandidaten,
        int brauchbareKandidaten,
        int mehrfachStabileFeldserien)
    {
        if (anzahl == 0)
        {
            return ("keine Historie", "Prüfbericht-Historie und WAV-Wiederanalysen erfassen.");
        }

        // Technical locks decide the trend only while no candidate is stable.
        if (technischeSperren > 0 && stabileKandidaten == 0)
        {
            return ("gesperrt", "Technische Sperren zuerst klären; keine produktive RX-Freigabe.");
        }

        // A series with two stable repetitions outranks two stable candidates that belong to
        // different series.
        if (mehrfachStabileFeldserien > 0)
        {
            return ("Feldserie stabil", "Stabile Feldserie mit unabhängiger Gegenstation fortsetzen; keine produktive RX-Freigabe.");
        }

        if (stabileKandidaten >= 2)
        {
            return ("mehrere stabile Serien", "Stabile Einzelserien gezielt wiederholen und Feldserienbindung prüfen.");
        }

        if (stabileKandidaten == 1)
        {
            return ("einzeln stabil", "Mindestens eine weitere deckungsgleiche Feldaufnahme erfassen; keine produktive RX-Freigabe.");
        }

        if (brauchbareKandidaten >= 2)
        {
            return ("mehrfach brauchbar", "Brauchbare Kandidaten wiederholen und auf stabile Deckungsgleichheit bringen.");
        }

        if (kandidaten > 0)
        {
            return ("Kandidat", "Freigabekandidaten weiter wiederholen, bis mehrere stabile Messungen vorliegen.");
        }

        if (laborHinweise > 0)
        {
            return ("prüfen", "Laborhinweise abarbeiten und danach erneut auswerten.");
        }

        if (offen > 0)
        {
            return ("offen", "Offene Prüfberichte per WAV-Wiederanalyse oder Feldaufnahme ergänzen.");
        }

        return ("unauffällig", "Keine auffällige RX-Stabilitätslage erkannt; weitere Messungen sammeln.");
    }

    /// <summary>
    /// Uses an explicit series id when one is set, otherwise derives one from profile, protocol id
    /// and recording id. For example profile sb-r, protocol prot-17-a and recording wav seq4 give
    /// SB-R:PROT-A/WAV with the real-series flag false.
    /// </summary>
    private static (string Kennung, bool IstEchteFeldserie) ErzeugeRxFeldserienZuordnung(
        Fb2SchmalbandRxWavPruefberichtHistorieEintrag eintrag)
    {
        var echteFeldserienKennung = NormalisiereEchteRxFeldserienKennung(eintrag.FeldserienKennung);
        if (!string.IsNullOrWhiteSpace(echteFeldserienKennung))
        {
            return (echteFeldserienKennung, true);
        }

        // The profile is only normalised, while protocol and recording ids are also stripped of
        // their variable parts, so repeated recordings of one setup share a derived key.
        var profil = NormalisiereRxFeldserienTeil(eintrag.ProfilKurzname, "UNBEKANNT");
        var protokoll = KuerzeRxFeldserienStamm(eintrag.ProtokollId, "PROTOKOLL");
        var audio = KuerzeRxFeldserienStamm(eintrag.AudioAufnahmeId, "AUDIO");
        return ($"{profil}:{protokoll}/{audio}", false);
    }

    /// <summary>
    /// Trims an explicit series id and returns empty for blank input or the placeholders nicht
    /// gesetzt, unbekannt, ohne and -, in any case, so such rows fall back to a derived id.
    /// </summary>
    private static string NormalisiereEchteRxFeldserienKennung(string? wert)
    {
        if (string.IsNullOrWhiteSpace(wert))
        {
            return string.Empty;
        }

        var normalisiert = wert.Trim();
        return normalisiert.Equals("nicht gesetzt", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("unbekannt", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("ohne", StringComparison.OrdinalIgnoreCase)
            || normalisiert.Equals("-", StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : normalisiert;
    }

    /// <summary>
    /// Returns the trimmed value, or the fallback for null, empty or whitespace input.
    /// </summary>
    private static string NormalisiereRxFeldinfo(string? wert, string ersatz)
    {
        return string.IsNullOrWhiteSpace(wert)
            ? ersatz
            : wert.Trim();
    }

    private static string SammleRxFeldinfos(IEnumerable<string?> werte, string ersatz)
    {
        return ErmittleRxFeldinfos(werte, ersatz).Text;
    }

    /// <summary>
    /// Returns the distinct field values of a group as display text plus their count. Nord, nord, a
    /// null and Süd with fallback nicht erfasst give nicht erfasst, Nord, Süd and count 3;
    /// duplicates compare ignoring case and the first spelling is kept.
    /// </summary>
    private static (string Text, int Anzahl) ErmittleRxFeldinfos(IEnumerable<string?> werte, string ersatz)
    {
        var eindeutig = werte
            .Select(wert => NormalisiereRxFeldinfo(wert, ersatz))
            .Where(wert => !string.IsNullOrWhiteSpace(wert))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Because every value was replaced by the fallback when blank, this branch fires only for
        // an empty input or a blank fallback; it still reports a count of 1.
        if (eindeutig.Length == 0)
        {
            return (ersatz, 1);
        }

        // At most four values are shown; with six distinct values the text ends with +2, while the
        // count stays 6.
        var sichtbar = eindeutig.Take(4).ToArray();
        var text = string.Join(", ", sichtbar);
        return (
            eindeutig.Length <= sichtbar.Length
                ? text
                : $"{text}, +{eindeutig.Length - sichtbar.Length}",
            eindeutig.Length);
    }

    /// <summary>
    /// Names each dimension that has more than one distinct value; two frequencies give Gemischte
    /// Felddaten: Frequenz vor einer Feldserienbewertung prüfen.
    /// </summary>
    private static string ErzeugeRxFeldserienFelddatenWarnung(
        int gegenstationen,
        int testorte,
        int frequenzen,
        int betriebsarten)
    {
        var abweichungen = new List<string>();
        if (gegenstationen > 1)
        {
            abweichungen.Add("Gegenstation");
        }

        if (testorte > 1)
        {
            abweichungen.Add("Testort");
        }

        if (frequenzen > 1)
        {
            abweichungen.Add("Frequenz");
        }

        if (betriebsarten > 1)
        {
            abweichungen.Add("Betriebsart");
        }

        return abweichungen.Count == 0
            ? "Felddaten einheitlich; Serie kann als zusammenhängende Messreihe geprüft werden."
            : "Gemischte Felddaten: " + string.Join(", ", abweichungen) + " vor einer Feldserienbewertung prüfen.";
    }

    /// <summary>
    /// Lists the distinct protocol ids of a series, ignoring case and sorted, showing five and a +n
    /// suffix beyond that.
    /// </summary>
    private static string ErzeugeRxFeldserienPruefberichte(
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege)
    {
        var eintraegeListe = eintraege
            .Select(eintrag => NormalisiereRxFeldinfo(eintrag.ProtokollId, "ohne Protokoll"))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        return "Prüfberichte " + KuerzeRxFeldserienListe(eintraegeListe, 5);
    }

    /// <summary>
    /// Lists each decision as id, stage and priority, most severe rank first and then by id,
    /// showing four; unlike the report list, duplicates are not removed.
    /// </summary>
    private static string ErzeugeRxFeldserienEntscheidungen(
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege)
    {
        var eintraegeListe = eintraege
            .OrderBy(eintrag => eintrag.Rang)
            .ThenBy(eintrag => eintrag.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Select(eintrag => NormalisiereRxFeldinfo(eintrag.ProtokollId, "ohne Protokoll") + " " + eintrag.Stufe + "/" + eintrag.Prioritaet)
            .ToArray();
        return "Entscheidungen " + KuerzeRxFeldserienListe(eintraegeListe, 4);
    }

    /// <summary>
    /// For mixed series, lists per entry only the dimensions that differ, such as P1: Frequenz A,
    /// Betriebsart B.
    /// </summary>
    private static string ErzeugeRxFeldserienFelddatenUrsachen(
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege,
        bool gegenstationGemischt,
        bool testortGemischt,
        bool frequenzGemischt,
        bool betriebsartGemischt)
    {
        if (!gegenstationGemischt && !testortGemischt && !frequenzGemischt && !betriebsartGemischt)
        {
            return "Keine gemischten Felddaten in den betroffenen Prüfberichten.";
        }

        // Entries are ordered by rank and then by id, so the causes shown first come from the most
        // severe decisions.
        var ursachen = eintraege
            .OrderBy(eintrag => eintrag.Rang)
            .ThenBy(eintrag => eintrag.ProtokollId, StringComparer.OrdinalIgnoreCase)
            .Select(eintrag =>
            {
                var abweichungen = new List<string>();
                if (gegenstationGemischt)
                {
                    abweichungen.Add("Gegenstation " + NormalisiereRxFeldinfo(eintrag.Gegenstation, "unbekannt"));
                }

                if (testortGemischt)
                {
                    abweichungen.Add("Testort " + NormalisiereRxFeldinfo(eintrag.Testort, "nicht erfasst"));
                }

                if (frequenzGemischt)
                {
                    abweichungen.Add("Frequenz " + NormalisiereRxFeldinfo(eintrag.Frequenz, "unbekannt"));
                }

                if (betriebsartGemischt)
                {
                    abweichungen.Add("Betriebsart " + NormalisiereRxFeldinfo(eintrag.Betriebsart, "unbekannt"));
                }

                return NormalisiereRxFeldinfo(eintrag.ProtokollId, "ohne Protokoll") + ": " + string.Join(", ", abweichungen);
            })
            .ToArray();
        return "Ursachen " + KuerzeRxFeldserienListe(ursachen, 4);
    }

    /// <summary>
    /// Joins values with semicolons, showing a limited number and appending +n for the rest; an
    /// empty list gives -.
    /// </summary>
    private static string KuerzeRxFeldserienListe(IReadOnlyList<string> werte, int sichtbareAnzahl)
    {
        if (werte.Count == 0)
        {
            return "-";
        }

        // A limit of zero or less still shows one value; seven values with limit 5 give a; b; c;
        // d; e; +2.
        var sichtbar = werte.Take(Math.Max(1, sichtbareAnzahl)).ToArray();
        var text = string.Join("; ", sichtbar);
        return werte.Count <= sichtbar.Length
            ? text
            : $"{text}; +{werte.Count - sichtbar.Length}";
    }

    /// <summary>
    /// Normalises a value into dash-separated uppercase parts and drops variable parts, so
    /// FB2-LABOR-03 becomes FB2-LABOR; when every part is variable the fallback is returned.
    /// </summary>
    private static string KuerzeRxFeldserienStamm(string? wert, string ersatz)
    {
        var normalisiert = NormalisiereRxFeldserienTeil(wert, ersatz);
        // Only the first six stable parts are kept, so longer ids that differ only after the sixth
        // stable part share one key.
        var stammteile = normalisiert
            .Split('-', StringSplitOptions.RemoveEmptyEntries)
            .Where(teil => !IstRxFeldserienVariablerTeil(teil))
            .Take(6)
            .ToArray();
        return stammteile.Length == 0
            ? ersatz
            : string.Join('-', stammteile);
    }

    /// <summary>
    /// Uppercases a value and keeps letters and digits, collapsing each run of other characters
    /// into one dash: a value like fb2 / labor_03 becomes FB2-LABOR-03.
    /// </summary>
    private static string NormalisiereRxFeldserienTeil(string? wert, string ersatz)
    {
        if (string.IsNullOrWhiteSpace(wert))
        {
            return ersatz;
        }

        var zeichen = new List<char>();
        var letztesWarTrenner = false;
        foreach (var akzent in wert.Trim().ToUpperInvariant())
        {
            if (char.IsLetterOrDigit(akzent))
            {
                zeichen.Add(akzent);
                letztesWarTrenner = false;
                continue;
            }

            // Leading separators are skipped because no dash is added while nothing has been kept
            // yet.
            if (!letztesWarTrenner && zeichen.Count > 0)
            {
                zeichen.Add('-');
                letztesWarTrenner = true;
            }
        }

        // A trailing separator leaves a final dash, which Trim removes; a value with no letters or
        // digits becomes the fallback.
        var normalisiert = new string(zeichen.ToArray()).Trim('-');
        return string.IsNullOrWhiteSpace(normalisiert) ? ersatz : normalisiert;
    }

    /// <summary>
    /// A part is variable when it is all digits, SEQ followed by one or more digits only, or CRC
    /// followed by anything; SEQ or CRC alone stays.
    /// </summary>
    private static bool IstRxFeldserienVariablerTeil(string teil)
    {
        return teil.All(char.IsDigit)
            || (teil.StartsWith("SEQ", StringComparison.OrdinalIgnoreCase)
                && teil.Skip(3).Any()
                && teil.Skip(3).All(char.IsDigit))
            || (teil.StartsWith("CRC", StringComparison.OrdinalIgnoreCase)
                && teil.Length > 3);
    }

    /// <summary>
    /// Matches an entry against a named filter; the filter names are compared exactly and
    /// case-sensitively, and an unknown name matches everything.
    /// </summary>
    private static bool PasstVergleichFilter(
        Fb2SchmalbandRxWavWiederanalyseVergleichEintrag eintrag,
        string filter,
        string? protokollId)
    {
        // Auswahl matches only with a non-blank protocol id; the RXT and CRC filters also match
        // the note text, so a technische Sperre entry shows under RXT ungültig even if its status
        // has another cause.
        return filter switch
        {
            "Alle" => true,
            "Auswahl" => !string.IsNullOrWhiteSpace(protokollId)
                && eintrag.ProtokollId.Equals(protokollId, StringComparison.OrdinalIgnoreCase),
            "P1 kritisch" => eintrag.Prioritaet.StartsWith("P1", StringComparison.OrdinalIgnoreCase),
            "P2 Abweichung" => eintrag.Prioritaet.StartsWith("P2", StringComparison.OrdinalIgnoreCase),
            "P3 beobachten" => eintrag.Prioritaet.StartsWith("P3", StringComparison.OrdinalIgnoreCase),
            "P4 OK" => eintrag.Prioritaet.StartsWith("P4", StringComparison.OrdinalIgnoreCase),
            "RXT ungültig" => eintrag.Gesamtstatus.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase)
                || eintrag.Auffaelligkeit.Contains("technische Sperre", StringComparison.OrdinalIgnoreCase),
            "CRC abweichend" => eintrag.Gesamtstatus.Contains("CRC abweichend", StringComparison.OrdinalIgnoreCase)
                || eintrag.Auffaelligkeit.Contains("Referenzabweichung", StringComparison.OrdinalIgnoreCase),
            _ => true
        };
    }

    /// <summary>
    /// Builds the deviation text from five checks in fixed order, joined by commas; with no finding
    /// it is deckungsgleich.
    /// </summary>
    private static string ErzeugeAbweichungsstatus(
        bool protokollGueltig,
        bool statusGueltig,
        bool auswertungGueltig,
        bool berichtPruefsummeGleich,
        int sampleAbweichung,
        bool istAuswertbar)
    {
        var abweichungen = new List<string>();
        if (!protokollGueltig)
        {
            abweichungen.Add("Protokoll-CRC ungültig");
        }

        // An invalid run status and an invalid test evaluation produce the same phrase, so the
        // text cannot tell them apart.
        if (!statusGueltig || !auswertungGueltig)
        {
            abweichungen.Add("RXT ungültig");
        }

        if (!berichtPruefsummeGleich)
        {
            abweichungen.Add("Bericht-CRC abweichend");
        }

        if (sampleAbweichung != 0)
        {
            abweichungen.Add("Samplelänge abweichend");
        }

        if (!istAuswertbar)
        {
            abweichungen.Add("wartet");
        }

        // For example a differing report checksum and a sample deviation of 3 on an otherwise
        // valid, evaluable run give Bericht-CRC abweichend, Samplelänge abweichend.
        return abweichungen.Count == 0
            ? "deckungsgleich"
            : string.Join(", ", abweichungen);
    }

    /// <summary>
    /// Picks one next step by precedence: invalid protocol, invalid run or evaluation, not yet
    /// evaluable, differing report checksum, otherwise record the result.
    /// </summary>
    private static string ErzeugeNaechsteAktion(
        bool protokollGueltig,
        bool statusGueltig,
        Fb2SchmalbandAudioRxTestAuswertung auswertung,
        bool berichtPruefsummeGleich)
    {
        if (!protokollGueltig)
        {
            return "Gespeicherten Prüfbericht neu laden oder erneut speichern.";
        }

        if (!statusGueltig || !auswertung.IstGueltig)
        {
            return "SB-R-Laborreferenz und WAV-Wiederanalyse erneut erzeugen.";
        }

        // While the evaluation is not evaluable, its own next action is passed through and a
        // differing report checksum is not mentioned.
        if (!auswertung.IstAuswertbar)
        {
            return auswertung.NaechsteAktion;
        }

        if (!berichtPruefsummeGleich)
        {
            return "Abweichung zwischen altem Prüfbericht und aktueller Referenz im Laborverlauf bewerten.";
        }

        return "Wiederanalyse im Laborverlauf festhalten; produktive RX-Umschaltung bleibt gesperrt.";
    }

    /// <summary>
    /// Maps a status text to priority, rank and note by searching for fixed phrases, most severe
    /// first.
    /// </summary>
    private static (string Prioritaet, int Rang, string Auffaelligkeit) BewerteVergleichPrioritaet(
        string gesamtstatus)
    {
        // Order matters: a status with both RXT ungültig and wartet gives rank 1, and one with
        // Bericht-CRC abweichend and wartet gives rank 2.
        if (gesamtstatus.Contains("Protokoll-CRC ungültig", StringComparison.OrdinalIgnoreCase)
            || gesamtstatus.Contains("RXT ungültig", StringComparison.OrdinalIgnoreCase))
        {
            return ("P1 kritisch", 1, "technische Sperre");
        }

        if (gesamtstatus.Contains("Bericht-CRC abweichend", StringComparison.OrdinalIgnoreCase)
            || gesamtstatus.Contains("Samplelänge abweichend", StringComparison.OrdinalIgnoreCase))
        {
            return ("P2 Abweichung", 2, "Referenzabweichung");
        }

        if (gesamtstatus.Contains("wartet", StringComparison.OrdinalIgnoreCase))
        {
            return ("P3 beobachten", 3, "Wartefall");
        }

        if (gesamtstatus.Contains("deckungsgleich", StringComparison.OrdinalIgnoreCase))
        {
            return ("P4 OK", 4, "unauffällig");
        }

        // For statuses produced by ErzeugeAbweichungsstatus one of the earlier tests always
        // matches; this branch covers other text with rank 3 and the note unklare Lage.
        return ("P3 prüfen", 3, "unklare Lage");
    }

    /// <summary>
    /// Serialises every event field in a fixed order and checksums the bytes; both ErzeugeEreignis
    /// and PruefeEreignis rely on this order.
    /// </summary>
    private static ushort BerechneEreignisPruefsumme(
        string protokollId,
        string audioAufnahmeId,
        string audioAufnahmePfad,
        ushort berichtPruefsummeAlt,
        ushort berichtPruefsummeAktuell,
        ushort protokollPruefsumme,
        ushort audioSamplePruefsumme,
        ushort aufzeichnungPruefsumme,
        ushort auswertungPruefsumme,
        int sampleAnzahl,
        int erwarteteRahmenSamples,
        int sampleAbweichung,
        bool berichtPruefsummeGleich,
        bool istAuswertbar,
        bool istFreigegeben,
        string abweichungsstatus,
        string meldung,
        string naechsteAktion)
    {
        var daten = new List<byte>();
        SchreibeText(daten, protokollId);
        SchreibeText(daten, audioAufnahmeId);
        SchreibeText(daten, audioAufnahmePfad);
        SchreibeUInt16(daten, berichtPruefsummeAlt);
        SchreibeUInt16(daten, berichtPruefsummeAktuell);
        SchreibeUInt16(daten, protokollPruefsumme);
        SchreibeUInt16(daten, audioSamplePruefsumme);
        SchreibeUInt16(daten, aufzeichnungPruefsumme);
        SchreibeUInt16(daten, auswertungPruefsumme);
        SchreibeInt32(daten, sampleAnzahl);
        SchreibeInt32(daten, erwarteteRahmenSamples);
        SchreibeInt32(daten, sampleAbweichung);
        // Each flag is one byte, 1 for true and 0 for false.
        daten.Add(berichtPruefsummeGleich ? (byte)1 : (byte)0);
        daten.Add(istAuswertbar ? (byte)1 : (byte)0);
        daten.Add(istFreigegeben ? (byte)1 : (byte)0);
        SchreibeText(daten, abweichungsstatus);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serialises ids, status, next action, the row count and then every row's five texts in list
    /// order, and checksums the bytes.
    /// </summary>
    private static ushort BerechneBilanzPruefsumme(
        string protokollId,
        string audioAufnahmeId,
        string gesamtstatus,
        string naechsteAktion,
        IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseBilanzZeile> zeilen)
    {
        var daten = new List<byte>();
        SchreibeText(daten, protokollId);
        SchreibeText(daten, audioAufnahmeId);
        SchreibeText(daten, gesamtstatus);
        SchreibeText(daten, naechsteAktion);
        // Writing the row count first keeps a list of rows distinct from the same texts split into
        // a different number of rows.
        SchreibeInt32(daten, zeilen.Count);
        foreach (var zeile in zeilen)
        {
            SchreibeText(daten, zeile.Pruefpunkt);
            SchreibeText(daten, zeile.Referenz);
            SchreibeText(daten, zeile.Wiederanalyse);
            SchreibeText(daten, zeile.Bewertung);
            SchreibeText(daten, zeile.Hinweis);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serialises a comparison entry, starting with its timestamp, and checksums the bytes.
    /// </summary>
    private static ushort BerechneVergleichEintragPruefsumme(
        DateTimeOffset erstelltAm,
        string protokollId,
        string audioAufnahmeId,
        string prioritaet,
        int rang,
        string auffaelligkeit,
        string gesamtstatus,
        string naechsteAktion,
        ushort bilanzPruefsumme)
    {
        var daten = new List<byte>();
        // The timestamp is written as Unix milliseconds, so the offset and any sub-millisecond
        // ticks are not covered: the same instant in two offsets gives the same checksum.
        SchreibeInt64(daten, erstelltAm.ToUnixTimeMilliseconds());
        SchreibeText(daten, protokollId);
        SchreibeText(daten, audioAufnahmeId);
        SchreibeText(daten, prioritaet);
        SchreibeInt32(daten, rang);
        SchreibeText(daten, auffaelligkeit);
        SchreibeText(daten, gesamtstatus);
        SchreibeText(daten, naechsteAktion);
        SchreibeUInt16(daten, bilanzPruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serialises all fields of a decision entry in a fixed order, shared by ErzeugeRxEntscheidung
    /// and PruefeRxEntscheidungEintrag.
    /// </summary>
    private static ushort BerechneRxEntscheidungEintragPruefsumme(
        string stufe,
        int rang,
        string protokollId,
        string profilKurzname,
        string feldserienKennung,
        bool istEchteFeldserie,
        string gegenstation,
        string testort,
        string frequenz,
        string betriebsart,
        string prioritaet,
        string kriterium,
        string empfehlung,
        string feldtestUrsache,
        string feldtestBeobachtung,
        string feldtestMassnahme,
        string feldtestErgebnis,
        int stabilitaetProzent,
        string stabilitaetsstufe,
        string stabilitaetsBegruendung,
        bool produktiveFreigabe,
        ushort? bilanzPruefsumme)
    {
        var daten = new List<byte>();
        SchreibeText(daten, stufe);
        SchreibeInt32(daten, rang);
        SchreibeText(daten, protokollId);
        SchreibeText(daten, profilKurzname);
        SchreibeText(daten, feldserienKennung);
        daten.Add(istEchteFeldserie ? (byte)1 : (byte)0);
        SchreibeText(daten, gegenstation);
        SchreibeText(daten, testort);
        SchreibeText(daten, frequenz);
        SchreibeText(daten, betriebsart);
        SchreibeText(daten, prioritaet);
        SchreibeText(daten, kriterium);
        SchreibeText(daten, empfehlung);
        SchreibeText(daten, feldtestUrsache);
        SchreibeText(daten, feldtestBeobachtung);
        SchreibeText(daten, feldtestMassnahme);
        SchreibeText(daten, feldtestErgebnis);
        SchreibeInt32(daten, stabilitaetProzent);
        SchreibeText(daten, stabilitaetsstufe);
        SchreibeText(daten, stabilitaetsBegruendung);
        daten.Add(produktiveFreigabe ? (byte)1 : (byte)0);
        // A presence byte precedes the optional balance checksum, so a missing checksum and a
        // checksum of 0 serialise differently.
        daten.Add(bilanzPruefsumme is null ? (byte)0 : (byte)1);
        if (bilanzPruefsumme is not null)
        {
            SchreibeUInt16(daten, bilanzPruefsumme.Value);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serialises every field of a field-series balance in a fixed order; the texts, counts and
    /// verdict are all covered.
    /// </summary>
    private static ushort BerechneRxFeldserienBilanzPruefsumme(
        string feldserienKennung,
        bool istEchteFeldserie,
        string gegenstationen,
        string testorte,
        string frequenzen,
        string betriebsarten,
        int gegenstationenAnzahl,
        int testorteAnzahl,
        int frequenzenAnzahl,
        int betriebsartenAnzahl,
        bool hatGemischteFelddaten,
        string felddatenStatus,
        string felddatenWarnung,
        string betroffenePruefberichte,
        string betroffeneEntscheidungen,
        string felddatenUrsachen,
        int gesamt,
        int stabil,
        int brauchbar,
        int kritisch,
        int offen,
        int gesperrt,
        int hoechsteStabilitaetProzent,
        int durchschnittStabilitaetProzent,
        string gesamtstatus,
        string empfehlung)
    {
        var daten = new List<byte>();
        SchreibeText(daten, feldserienKennung);
        daten.Add(istEchteFeldserie ? (byte)1 : (byte)0);
        SchreibeText(daten, gegenstationen);
        SchreibeText(daten, testorte);
        SchreibeText(daten, frequenzen);
        SchreibeText(daten, betriebsarten);
        SchreibeInt32(daten, gegenstationenAnzahl);
        SchreibeInt32(daten, testorteAnzahl);
        SchreibeInt32(daten, frequenzenAnzahl);
        SchreibeInt32(daten, betriebsartenAnzahl);
        daten.Add(hatGemischteFelddaten ? (byte)1 : (byte)0);
        SchreibeText(daten, felddatenStatus);
        SchreibeText(daten, felddatenWarnung);
        SchreibeText(daten, betroffenePruefberichte);
        SchreibeText(daten, betroffeneEntscheidungen);
        SchreibeText(daten, felddatenUrsachen);
        SchreibeInt32(daten, gesamt);
        SchreibeInt32(daten, stabil);
        SchreibeInt32(daten, brauchbar);
        SchreibeInt32(daten, kritisch);
        SchreibeInt32(daten, offen);
        SchreibeInt32(daten, gesperrt);
        SchreibeInt32(daten, hoechsteStabilitaetProzent);
        SchreibeInt32(daten, durchschnittStabilitaetProzent);
        SchreibeText(daten, gesamtstatus);
        SchreibeText(daten, empfehlung);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Serialises the stability summary figures, leading series, leading profile, trend and
    /// recommendation.
    /// </summary>
    private static ushort BerechneRxStabilitaetsVerlaufPruefsumme(
        int kandidaten,
        int stabileKandidaten,
        int brauchbareKandidaten,
        int feldserien,
        int mehrfachStabileFeldserien,
        int hoechsteStabilitaetProzent,
        int durchschnittStabilitaetProzent,
        string fuehrendeFeldserie,
        string fuehrendesProfil,
        string trend,
        string empfehlung)
    {
        var daten = new List<byte>();
        SchreibeInt32(daten, kandidaten);
        SchreibeInt32(daten, stabileKandidaten);
        SchreibeInt32(daten, brauchbareKandidaten);
        SchreibeInt32(daten, feldserien);
        SchreibeInt32(daten, mehrfachStabileFeldserien);
        SchreibeInt32(daten, hoechsteStabilitaetProzent);
        SchreibeInt32(daten, durchschnittStabilitaetProzent);
        SchreibeText(daten, fuehrendeFeldserie);
        SchreibeText(daten, fuehrendesProfil);
        SchreibeText(daten, trend);
        SchreibeText(daten, empfehlung);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Hashes the status text, the entry count and each entry's checksum in list order, not the
    /// entry contents themselves.
    /// </summary>
    private static ushort BerechneVergleichPruefsumme(
        string gesamtstatus,
        IReadOnlyList<Fb2SchmalbandRxWavWiederanalyseVergleichEintrag> eintraege)
    {
        var daten = new List<byte>();
        SchreibeText(daten, gesamtstatus);
        SchreibeInt32(daten, eintraege.Count);
        foreach (var eintrag in eintraege)
        {
            SchreibeUInt16(daten, eintrag.EintragPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Combines the status text, the summary checksum and the counted, ordered checksums of
    /// balances and entries; changing any child's content without its checksum is caught by the
    /// child verifiers instead.
    /// </summary>
    private static ushort BerechneRxEntscheidungPruefsumme(
        string gesamtstatus,
        Fb2SchmalbandRxWavRxStabilitaetsVerlauf stabilitaetsVerlauf,
        IReadOnlyList<Fb2SchmalbandRxWavRxFeldserienBilanz> feldserienBilanzen,
        IReadOnlyList<Fb2SchmalbandRxWavRxEntscheidungEintrag> eintraege)
    {
        var daten = new List<byte>();
        SchreibeText(daten, gesamtstatus);
        SchreibeUInt16(daten, stabilitaetsVerlauf.VerlaufPruefsumme);
        SchreibeInt32(daten, feldserienBilanzen.Count);
        foreach (var bilanz in feldserienBilanzen)
        {
            SchreibeUInt16(daten, bilanz.BilanzPruefsumme);
        }

        SchreibeInt32(daten, eintraege.Count);
        foreach (var eintrag in eintraege)
        {
            SchreibeUInt16(daten, eintrag.EintragPruefsumme);
        }

        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Writes a text as its UTF-8 byte length followed by the bytes, so the pair (ab, c) differs
    /// from (a, bc); null is written like an empty string.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        // The length counts bytes, not characters: ä takes two bytes.
        var bytes = System.Text.Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Writes a 16-bit value high byte first.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Writes a 64-bit value as eight bytes, most significant first.
    /// </summary>
    private static void SchreibeInt64(List<byte> daten, long wert)
    {
        daten.Add((byte)((wert >> 56) & 0xFF));
        daten.Add((byte)((wert >> 48) & 0xFF));
        daten.Add((byte)((wert >> 40) & 0xFF));
        daten.Add((byte)((wert >> 32) & 0xFF));
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Writes a 32-bit value as four bytes, most significant first; negative numbers keep their
    /// two's-complement bytes.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
