/*
 * Wraps file chunks and chunk re-requests (NACKs) into mesh forwarding envelopes, unwraps them by
 * checking the envelope's type tag, and turns packet observations, outbox entries and the local
 * send buffer into status summaries, resume checks and diagnoses. The tags "DateiChunk" and
 * "DateiNack" written by the two Erzeuge methods are the same strings the decoders and the private
 * outbox helpers test, so they must change together. Chunk indices are zero-based inside the code,
 * while every user-facing list and the selection text parsed by WaehleChunksFuerWiederaufnahme is
 * one-based. Status words such as "zugestellt" and "fehlgeschlagen" are compared ignoring case and
 * are what ties observations, outbox entries and the derived summaries together. The class has no
 * fields, so nothing is shared between calls and the methods can be called in any order.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Kodiert Datei-Chunks als echte Mesh-Nutzlast-Envelope und wertet Mesh-ACKs aus.
/// Die eigentliche Datei-Nutzlast bleibt kompatibel ueber DateiTransferCodec in
/// MeshWeiterleitungNutzlast.Nutzlast abgelegt.
/// </summary>
public static class DateiMeshTransferCodec
{
    /// <summary>
    /// Builds the envelope for one chunk. The route list starts with only the origin call sign, and
    /// restHops below 1 is raised to 1, so 0 or -2 both become 1. The packet id is derived from
    /// origin, sequence number and jetzt, the creation time is jetzt in Unix seconds, and
    /// Normalisiere receives the same jetzt, so all three agree on one instant.
    /// </summary>
    public static MeshWeiterleitungNutzlast ErzeugeDateiChunkWeiterleitung(
        string zielRufzeichen,
        string ursprungRufzeichen,
        DateiChunkNutzlast chunk,
        ushort sequenznummer,
        DateTimeOffset jetzt,
        int restHops,
        int gueltigSekunden)
    {
        // The tag "DateiChunk" is what VersucheDateiChunkDekodieren and
        // DekodiereDateiChunkAusAusgangskorb require; an envelope with any other tag is never read
        // back as a chunk.
        return MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            zielRufzeichen,
            ursprungRufzeichen,
            new[] { ursprungRufzeichen },
            Math.Max(1, restHops),
            DateiTransferCodec.KodiereNutzlast(chunk),
            MeshPaketKennung.Erzeuge(ursprungRufzeichen, sequenznummer, jetzt),
            jetzt.ToUnixTimeSeconds(),
            gueltigSekunden,
            "DateiChunk"), jetzt);
    }

    /// <summary>
    /// Same envelope layout as the chunk variant, but the payload is a DateiChunkAnforderung
    /// encoded by DateiTransferCodec.KodiereAnforderung and the tag is "DateiNack", which
    /// VersucheDateiNackDekodieren and the NACK grouping in ErzeugeArbeitsuebersichten depend on.
    /// </summary>
    public static MeshWeiterleitungNutzlast ErzeugeDateiNackWeiterleitung(
        string zielRufzeichen,
        string ursprungRufzeichen,
        DateiChunkAnforderung anforderung,
        ushort sequenznummer,
        DateTimeOffset jetzt,
        int restHops,
        int gueltigSekunden)
    {
        return MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            zielRufzeichen,
            ursprungRufzeichen,
            new[] { ursprungRufzeichen },
            Math.Max(1, restHops),
            DateiTransferCodec.KodiereAnforderung(anforderung),
            MeshPaketKennung.Erzeuge(ursprungRufzeichen, sequenznummer, jetzt),
            jetzt.ToUnixTimeSeconds(),
            gueltigSekunden,
            "DateiNack"), jetzt);
    }

    /// <summary>
    /// Rejects by tag alone before the payload is touched; only a "DateiChunk" envelope, compared
    /// ignoring case, is passed to DateiTransferCodec.VersucheDekodieren, whose result, chunk and
    /// error text are returned unchanged.
    /// </summary>
    public static bool VersucheDateiChunkDekodieren(
        MeshWeiterleitungNutzlast weiterleitung,
        out DateiChunkNutzlast? chunk,
        out string fehler)
    {
        if (!weiterleitung.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase))
        {
            chunk = null;
            fehler = "Die Mesh-Nutzlast ist kein Datei-Chunk.";
            return false;
        }

        return DateiTransferCodec.VersucheDekodieren(weiterleitung.Nutzlast, out chunk, out fehler);
    }

    /// <summary>
    /// NACK counterpart of the chunk decoder: a wrong tag fails with a fixed message, otherwise the
    /// result and error come from DateiTransferCodec.VersucheAnforderungDekodieren.
    /// </summary>
    public static bool VersucheDateiNackDekodieren(
        MeshWeiterleitungNutzlast weiterleitung,
        out DateiChunkAnforderung? anforderung,
        out string fehler)
    {
        if (!weiterleitung.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase))
        {
            anforderung = null;
            fehler = "Die Mesh-Nutzlast ist kein Datei-NACK.";
            return false;
        }

        return DateiTransferCodec.VersucheAnforderungDekodieren(weiterleitung.Nutzlast, out anforderung, out fehler);
    }

    public static string ErzeugeChunkKurztext(DateiChunkNutzlast chunk)
    {
        // The index is zero-based but shown one-based, so index 0 of a 5-chunk file reads "Chunk
        // 1/5".
        return $"Datei {chunk.Dateiname} Chunk {chunk.ChunkIndex + 1}/{chunk.ChunkAnzahl}";
    }

    /// <summary>
    /// Summarises the observations of one file. Id and name are taken from the first observation
    /// with a non-blank DateiId, so callers should pass a single file's observations, as
    /// ErzeugeArbeitsuebersichten does after grouping. With no usable observation it returns a
    /// placeholder with id "-", zero counts and status "Mesh offen".
    /// </summary>
    public static MeshDateiTransferUebersicht ErzeugeUebersicht(IEnumerable<MeshDateiPaketBeobachtung> beobachtungen)
    {
        MeshDateiPaketBeobachtung[] relevanteBeobachtungen = beobachtungen
            .Where(beobachtung => !string.IsNullOrWhiteSpace(beobachtung.DateiId))
            .ToArray();

        if (relevanteBeobachtungen.Length == 0)
        {
            return new MeshDateiTransferUebersicht(
                "-",
                "unbekannt",
                0,
                0,
                0,
                0,
                0,
                Array.Empty<int>(),
                Array.Empty<int>(),
                "Mesh offen",
                "Noch keine Mesh-Datei-Pakete bekannt.");
        }

        MeshDateiPaketBeobachtung erstesPaket = relevanteBeobachtungen[0];
        // The chunk count is the larger of the first packet's declared count and the highest seen
        // index plus one, so a stray index widens it: declared 4, index 5 observed, count 6.
        int chunkAnzahl = Math.Max(
            erstesPaket.ChunkAnzahl,
            relevanteBeobachtungen.Max(paket => paket.ChunkIndex + 1));
        // Distinct indices with at least one "zugestellt" observation; repeated reports of the
        // same chunk count once.
        int[] zugestellt = relevanteBeobachtungen
            .Where(paket => paket.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase))
            .Select(paket => paket.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        // Every status other than delivered or failed counts as waiting, so one index can appear
        // here and in zugestellt at the same time when it was observed in both states.
        int[] wartend = relevanteBeobachtungen
            .Where(paket =>
                !paket.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase)
                && !paket.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase))
            .Select(paket => paket.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        // A failed index is reported only if no other observation of it is delivered or still
        // waiting, so a retry in progress hides an earlier failure of that chunk.
        int[] fehlgeschlagen = relevanteBeobachtungen
            .Where(paket =>
                paket.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase)
                && !zugestellt.Contains(paket.ChunkIndex)
                && !wartend.Contains(paket.ChunkIndex))
            .Select(paket => paket.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        // Open chunks are waiting indices within range that are not delivered; indices never
        // observed appear in no list. Example with 4 chunks: 0 delivered, 1 failed and then
        // resent, 2 sent gives zugestellt [0], wartend [1, 2], fehlgeschlagen [], offen [1, 2],
        // and index 3 nowhere.
        int[] offen = Enumerable.Range(0, chunkAnzahl)
            .Where(index => !zugestellt.Contains(index) && !fehlgeschlagen.Contains(index) && wartend.Contains(index))
            .ToArray();

        // Full delivery outranks failures and failures outrank waiting; the message below makes
        // the same choice. The example above yields "Mesh wartet" and the text "1/4 per Mesh-ACK
        // bestätigt, offen 2, 3".
        string status = zugestellt.Length >= chunkAnzahl
            ? "Mesh zugestellt"
            : fehlgeschlagen.Length > 0
                ? "Mesh Fehler"
                : "Mesh wartet";
        string meldung = zugestellt.Length >= chunkAnzahl
            ? $"Mesh-Datei {erstesPaket.Dateiname}: alle {chunkAnzahl} Chunk(s) zugestellt."
            : fehlgeschlagen.Length > 0
                ? $"Mesh-Datei {erstesPaket.Dateiname}: {zugestellt.Length}/{chunkAnzahl} zugestellt, fehlgeschlagen {FormatiereChunkListe(fehlgeschlagen)}."
                : $"Mesh-Datei {erstesPaket.Dateiname}: {zugestellt.Length}/{chunkAnzahl} per Mesh-ACK bestätigt, offen {FormatiereChunkListe(offen)}.";

        return new MeshDateiTransferUebersicht(
            erstesPaket.DateiId,
            erstesPaket.Dateiname,
            zugestellt.Length,
            fehlgeschlagen.Length,
            offen.Length,
            chunkAnzahl,
            BerechneProzent(zugestellt.Length, chunkAnzahl),
            offen,
            fehlgeschlagen,
            status,
            meldung);
    }

    public static bool IstUebertragungAbgeschlossen(MeshDateiTransferUebersicht uebersicht)
    {
        // The ChunkAnzahl > 0 guard keeps the empty placeholder from ErzeugeUebersicht from
        // counting as a finished transfer.
        return uebersicht.ChunkAnzahl > 0 && uebersicht.ZugestellteChunks >= uebersicht.ChunkAnzahl;
    }

    public static bool IstUebertragungEndgueltigFehlgeschlagen(MeshDateiTransferUebersicht uebersicht)
    {
        // Final failure needs at least one failed chunk, none open, and delivered plus failed
        // covering the count. With 4 chunks, 3 delivered and 1 failed is final; 2 delivered, 1
        // failed and 0 open is not, because one chunk was never observed.
        return uebersicht.ChunkAnzahl > 0
            && uebersicht.GescheiterteChunks > 0
            && uebersicht.OffeneChunks == 0
            && uebersicht.ZugestellteChunks + uebersicht.GescheiterteChunks >= uebersicht.ChunkAnzahl;
    }

    /// <summary>
    /// Decides whether a file can be resent from the local send buffer. Buffer chunks and decoded
    /// outbox chunks are filtered to dateiId ignoring case, the expected count is derived from
    /// both, and three checks run in order, the first failing one deciding the message; the
    /// returned record always carries all counts and index lists.
    /// </summary>
    public static MeshDateiResumePruefung PruefeResumeBereitschaft(
        string dateiId,
        IEnumerable<DateiChunkNutzlast> sendepufferChunks,
        IEnumerable<MeshAusgangskorbEintrag> ausgangskorbEintraege)
    {
        // Ordering by index makes the first element the lowest chunk, which supplies name and
        // declared count below.
        DateiChunkNutzlast[] relevanteSendepufferChunks = sendepufferChunks
            .Where(chunk => chunk.DateiId.Equals(dateiId, StringComparison.OrdinalIgnoreCase))
            .OrderBy(chunk => chunk.ChunkIndex)
            .ToArray();

        // Outbox entries that are not chunk envelopes or fail to decode come back with a null
        // chunk and are dropped here, together with chunks of other files.
        var relevanteAusgangskorbEintraege = ausgangskorbEintraege
            .Select(DekodiereDateiChunkAusAusgangskorb)
            .Where(paar => paar.Chunk is not null && paar.Chunk.DateiId.Equals(dateiId, StringComparison.OrdinalIgnoreCase))
            .Select(paar => new { Eintrag = paar.Eintrag, Chunk = paar.Chunk! })
            .ToArray();

        // The name comes from the buffer first, then the outbox, else "unbekannt".
        string dateiname = relevanteSendepufferChunks.FirstOrDefault()?.Dateiname
            ?? relevanteAusgangskorbEintraege.FirstOrDefault()?.Chunk.Dateiname
            ?? "unbekannt";
        // Larger of the first buffer chunk's declared count and the largest count among outbox
        // chunks; 0 when neither source has a chunk of this file.
        int chunkAnzahl = Math.Max(
            relevanteSendepufferChunks.FirstOrDefault()?.ChunkAnzahl ?? 0,
            relevanteAusgangskorbEintraege.Select(paar => paar.Chunk.ChunkAnzahl).DefaultIfEmpty(0).Max());
        int[] sendepufferIndizes = relevanteSendepufferChunks
            .Select(chunk => chunk.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        int[] ausgangskorbIndizes = relevanteAusgangskorbEintraege
            .Select(paar => paar.Chunk.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        // MeshAusgangskorbRegeln.IstOffen decides which outbox entries still count as pending; the
        // result lists distinct chunk indices, not entries.
        int[] wartendeIndizes = relevanteAusgangskorbEintraege
            .Where(paar => MeshAusgangskorbRegeln.IstOffen(paar.Eintrag))
            .Select(paar => paar.Chunk.ChunkIndex)
            .Distinct()
            .Order()
            .ToArray();
        // Every expected index 0 to count-1 absent from the buffer; empty when the count is 0.
        int[] fehlendeSendepufferchunks = Enumerable.Range(0, chunkAnzahl)
            .Where(index => !sendepufferIndizes.Contains(index))
            .ToArray();

        // First check: nothing to resume without a known count or buffered chunks. Example for the
        // later checks: count 5, buffer holding 0, 1, 2 and 4, outbox entries present, passes this
        // and the next check and fails the third with "fehlen Chunk(s) 4".
        if (chunkAnzahl <= 0 || sendepufferIndizes.Length == 0)
        {
            return new MeshDateiResumePruefung(
                dateiId,
                dateiname,
                sendepufferIndizes.Length,
                ausgangskorbIndizes.Length,
                wartendeIndizes.Length,
                chunkAnzahl,
                fehlendeSendepufferchunks,
                wartendeIndizes,
                false,
                $"Resume nicht möglich: Datei {dateiname} fehlt im Sendepuffer.");
        }

        // Buffered data alone is not enough; without any outbox entry for the file there is no
        // mesh delivery state to resume from.
        if (ausgangskorbIndizes.Length == 0)
        {
            return new MeshDateiResumePruefung(
                dateiId,
                dateiname,
                sendepufferIndizes.Length,
                ausgangskorbIndizes.Length,
                wartendeIndizes.Length,
                chunkAnzahl,
                fehlendeSendepufferchunks,
                wartendeIndizes,
                false,
                $"Resume unvollständig: Für {dateiname} gibt es keinen Mesh-Ausgangskorbstatus.");
        }

        if (fehlendeSendepufferchunks.Length > 0)
        {
            return new MeshDateiResumePruefung(
                dateiId,
                dateiname,
                sendepufferIndizes.Length,
                ausgangskorbIndizes.Length,
                wartendeIndizes.Length,
                chunkAnzahl,
                fehlendeSendepufferchunks,
                wartendeIndizes,
                false,
                $"Resume unvollständig: Im Sendepuffer fehlen Chunk(s) {FormatiereChunkListe(fehlendeSendepufferchunks)} für {dateiname}.");
        }

        // Ready means the buffer holds every chunk and at least one outbox entry exists; whether
        // any delivery is still open does not affect this result.
        return new MeshDateiResumePruefung(
            dateiId,
            dateiname,
            sendepufferIndizes.Length,
            ausgangskorbIndizes.Length,
            wartendeIndizes.Length,
            chunkAnzahl,
            fehlendeSendepufferchunks,
            wartendeIndizes,
            true,
            $"Resume bereit: {dateiname}, {sendepufferIndizes.Length}/{chunkAnzahl} Chunk(s) im Sendepuffer, {wartendeIndizes.Length} offene Mesh-Zustellung(en).");
    }

    /// <summary>
    /// Turns user text into sorted, distinct zero-based indices. Empty text or "offen" selects the
    /// defaults, "alle" selects every chunk, and anything else is read as a comma or semicolon
    /// separated list of one-based numbers and ranges.
    /// </summary>
    public static DateiChunkAuswahlErgebnis WaehleChunksFuerWiederaufnahme(
        string auswahlText,
        IEnumerable<int> standardChunkIndizes,
        int chunkAnzahl)
    {
        // With no known chunks every selection is refused before the text is examined.
        if (chunkAnzahl <= 0)
        {
            return new DateiChunkAuswahlErgebnis(
                false,
                Array.Empty<int>(),
                $"Chunk-Auswahl nicht möglich: keine Chunks bekannt.");
        }

        // Defaults outside 0 to chunkAnzahl-1 are dropped and duplicates removed, so indices from
        // a larger earlier count do not leak into the selection.
        int[] standard = standardChunkIndizes
            .Where(index => index >= 0 && index < chunkAnzahl)
            .Distinct()
            .Order()
            .ToArray();

        string text = auswahlText.Trim();
        if (string.IsNullOrWhiteSpace(text) || text.Equals("offen", StringComparison.OrdinalIgnoreCase))
        {
            // If no default survives, "offen" falls back to all chunks instead of failing.
            int[] offenAuswahl = standard.Length > 0
                ? standard
                : Enumerable.Range(0, chunkAnzahl).ToArray();
            return new DateiChunkAuswahlErgebnis(
                true,
                offenAuswahl,
                $"Chunk-Auswahl: {FormatiereChunkListe(offenAuswahl)}.");
        }

        if (text.Equals("alle", StringComparison.OrdinalIgnoreCase))
        {
            int[] alleAuswahl = Enumerable.Range(0, chunkAnzahl).ToArray();
            return new DateiChunkAuswahlErgebnis(
                true,
                alleAuswahl,
                $"Chunk-Auswahl: {FormatiereChunkListe(alleAuswahl)}.");
        }

        // The sorted set removes duplicates and orders the result, so "3, 1-2, 2" ends as [0, 1,
        // 2].
        SortedSet<int> indizes = new();
        // Both separators are accepted and blank parts are dropped, so ",;" yields no parts and is
        // refused as empty.
        string[] teile = text.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (teile.Length == 0)
        {
            return new DateiChunkAuswahlErgebnis(false, Array.Empty<int>(), "Chunk-Auswahl ist leer.");
        }

        // Any invalid part rejects the whole selection, including indices already collected from
        // earlier parts.
        foreach (string teil in teile)
        {
            if (teil.Contains('-', StringComparison.Ordinal))
            {
                // Empty pieces are removed by the split, so "-3" or "3-" has one bound and is
                // rejected as invalid, and negative numbers cannot be written in a range.
                string[] grenzen = teil.Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                if (grenzen.Length != 2
                    || !int.TryParse(grenzen[0], out int von)
                    || !int.TryParse(grenzen[1], out int bis))
                {
                    return new DateiChunkAuswahlErgebnis(false, Array.Empty<int>(), $"Chunk-Bereich „{teil}“ ist ungültig.");
                }

                if (von > bis)
                {
                    return new DateiChunkAuswahlErgebnis(false, Array.Empty<int>(), $"Chunk-Bereich „{teil}“ läuft rückwärts.");
                }

                // Bounds are one-based and inclusive: with 5 chunks "2-4" adds indices 1, 2 and 3,
                // while "0-2" or "4-6" is rejected.
                if (von < 1 || bis > chunkAnzahl)
                {
                    return new DateiChunkAuswahlErgebnis(
                        false,
                        Array.Empty<int>(),
                        $"Chunk-Bereich „{teil}“ liegt außerhalb 1-{chunkAnzahl}.");
                }

                for (int bereichsNummer = von; bereichsNummer <= bis; bereichsNummer++)
                {
                    indizes.Add(bereichsNummer - 1);
                }

                continue;
            }

            // A part without a hyphen must be a single number in 1 to chunkAnzahl; "3" adds index
            // 2.
            if (!int.TryParse(teil, out int chunkNummer))
            {
                return new DateiChunkAuswahlErgebnis(false, Array.Empty<int>(), $"Chunk „{teil}“ ist ungültig.");
            }

            if (chunkNummer < 1 || chunkNummer > chunkAnzahl)
            {
                return new DateiChunkAuswahlErgebnis(
                    false,
                    Array.Empty<int>(),
                    $"Chunk „{teil}“ liegt außerhalb 1-{chunkAnzahl}.");
            }

            indizes.Add(chunkNummer - 1);
        }

        if (indizes.Count == 0)
        {
            return new DateiChunkAuswahlErgebnis(false, Array.Empty<int>(), "Chunk-Auswahl ist leer.");
        }

        int[] auswahl = indizes.ToArray();
        return new DateiChunkAuswahlErgebnis(
            true,
            auswahl,
            $"Chunk-Auswahl: {FormatiereChunkListe(auswahl)}.");
    }

    /// <summary>
    /// Builds one work overview per file id found in observations, outbox chunk entries or outbox
    /// NACK entries, ordered by id ignoring case. Counts come from the observation summary when
    /// observations exist and from outbox entries otherwise, and status and next action follow
    /// fixed priorities.
    /// </summary>
    public static IReadOnlyList<MeshDateiArbeitsUebersicht> ErzeugeArbeitsuebersichten(
        IEnumerable<MeshDateiPaketBeobachtung> beobachtungen,
        IEnumerable<MeshAusgangskorbEintrag> ausgangskorbEintraege)
    {
        Dictionary<string, MeshDateiPaketBeobachtung[]> beobachtungGruppen = beobachtungen
            .Where(beobachtung => !string.IsNullOrWhiteSpace(beobachtung.DateiId))
            .GroupBy(beobachtung => beobachtung.DateiId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => gruppe.ToArray(),
                StringComparer.OrdinalIgnoreCase);

        // Chunk entries are grouped by the DateiId inside the decoded chunk, so undecodable or
        // non-chunk entries take part in no group.
        Dictionary<string, (MeshAusgangskorbEintrag Eintrag, DateiChunkNutzlast Chunk)[]> chunkEintraege = ausgangskorbEintraege
            .Select(DekodiereDateiChunkAusAusgangskorb)
            .Where(paar => paar.Chunk is not null)
            .Select(paar => (paar.Eintrag, Chunk: paar.Chunk!))
            .GroupBy(paar => paar.Chunk.DateiId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => gruppe.ToArray(),
                StringComparer.OrdinalIgnoreCase);

        Dictionary<string, (MeshAusgangskorbEintrag Eintrag, DateiChunkAnforderung Anforderung)[]> nackEintraege = ausgangskorbEintraege
            .Select(DekodiereDateiNackAusAusgangskorb)
            .Where(paar => paar.Anforderung is not null)
            .Select(paar => (paar.Eintrag, Anforderung: paar.Anforderung!))
            .GroupBy(paar => paar.Anforderung.DateiId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                gruppe => gruppe.Key,
                gruppe => gruppe.ToArray(),
                StringComparer.OrdinalIgnoreCase);

        // All three dictionaries compare ids ignoring case, so the lookups below succeed whichever
        // spelling Distinct keeps.
        return beobachtungGruppen.Keys
            .Concat(chunkEintraege.Keys)
            .Concat(nackEintraege.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(dateiId => dateiId, StringComparer.OrdinalIgnoreCase)
            .Select(dateiId =>
            {
                beobachtungGruppen.TryGetValue(dateiId, out MeshDateiPaketBeobachtung[]? paketGruppe);
                chunkEintraege.TryGetValue(dateiId, out (MeshAusgangskorbEintrag Eintrag, DateiChunkNutzlast Chunk)[]? chunkGruppe);
                nackEintraege.TryGetValue(dateiId, out (MeshAusgangskorbEintrag Eintrag, DateiChunkAnforderung Anforderung)[]? nackGruppe);
                // Missing groups become empty arrays so the code below needs no null checks.
                paketGruppe ??= Array.Empty<MeshDateiPaketBeobachtung>();
                chunkGruppe ??= Array.Empty<(MeshAusgangskorbEintrag Eintrag, DateiChunkNutzlast Chunk)>();
                nackGruppe ??= Array.Empty<(MeshAusgangskorbEintrag Eintrag, DateiChunkAnforderung Anforderung)>();

                // Without observations there is no summary, and the following values fall back to
                // the outbox entries.
                MeshDateiTransferUebersicht? transferUebersicht = paketGruppe.Length == 0
                    ? null
                    : ErzeugeUebersicht(paketGruppe);

                // FirstOrDefault on an empty tuple array returns a default tuple whose fields are
                // null, which is why its fields are read with ?. before falling back.
                string dateiname = transferUebersicht?.Dateiname
                    ?? chunkGruppe.FirstOrDefault().Chunk?.Dateiname
                    ?? nackGruppe.FirstOrDefault().Anforderung?.Dateiname
                    ?? "unbekannt";
                int chunkAnzahl = Math.Max(
                    transferUebersicht?.ChunkAnzahl ?? 0,
                    chunkGruppe.Select(paar => paar.Chunk.ChunkAnzahl).DefaultIfEmpty(0).Max());
                // The fallback counts count outbox entries, not distinct chunk indices, so two
                // entries for one chunk count twice.
                int zugestellteChunks = transferUebersicht?.ZugestellteChunks
                    ?? chunkGruppe.Count(paar => paar.Eintrag.Status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase));
                int gescheiterteChunks = transferUebersicht?.GescheiterteChunks
                    ?? chunkGruppe.Count(paar => paar.Eintrag.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase));
                int offeneChunks = transferUebersicht?.OffeneChunks
                    ?? chunkGruppe.Count(paar => MeshAusgangskorbRegeln.IstOffen(paar.Eintrag));
                // Always taken from the outbox, unlike offeneChunks, so the two can differ when
                // observations exist.
                int offeneAusgangskorbEintraege = chunkGruppe.Count(paar => MeshAusgangskorbRegeln.IstOffen(paar.Eintrag));
                int offeneNackEintraege = nackGruppe.Count(paar => MeshAusgangskorbRegeln.IstOffen(paar.Eintrag));

                string zielRufzeichen = paketGruppe.FirstOrDefault()?.ZielRufzeichen
                    ?? chunkGruppe.FirstOrDefault().Eintrag?.ZielRufzeichen
                    ?? nackGruppe.FirstOrDefault().Eintrag?.ZielRufzeichen
                    ?? "-";

                // Status priority: open NACK, then any open delivery, then failures, then full
                // delivery, else "Mesh prüfen".
                string status = offeneNackEintraege > 0
                    ? "NACK offen"
                    : offeneAusgangskorbEintraege > 0 || offeneChunks > 0
                        ? "Mesh offen"
                        : gescheiterteChunks > 0
                            ? "Mesh Fehler"
                            : chunkAnzahl > 0 && zugestellteChunks >= chunkAnzahl
                                ? "Mesh zugestellt"
                                : "Mesh prüfen";

                // The action priority differs from the status: failures come before open
                // deliveries, so a file with both open and failed chunks shows status "Mesh offen"
                // but action "Resume prüfen".
                string naechsteAktion = offeneNackEintraege > 0
                    ? "NACK abwarten"
                    : gescheiterteChunks > 0
                        ? "Resume prüfen"
                        : offeneAusgangskorbEintraege > 0 || offeneChunks > 0
                            ? "ACK abwarten"
                            : chunkAnzahl > 0 && zugestellteChunks >= chunkAnzahl
                                ? "keine"
                                : "Status prüfen";

                string meldung = $"Datei {dateiname}: {zugestellteChunks}/{chunkAnzahl} zugestellt, {offeneChunks} offen, " +
                    $"{gescheiterteChunks} Fehler, {offeneNackEintraege} offene NACK(s), Ziel {zielRufzeichen}.";

                return new MeshDateiArbeitsUebersicht(
                    dateiId,
                    dateiname,
                    zielRufzeichen,
                    chunkAnzahl,
                    zugestellteChunks,
                    offeneChunks,
                    gescheiterteChunks,
                    offeneAusgangskorbEintraege,
                    offeneNackEintraege,
                    status,
                    naechsteAktion,
                    meldung);
            })
            .ToArray();
    }

    /// <summary>
    /// A blank filter is treated as "Offen". The recognised words are "Alle", "Erledigt", "Fehler"
    /// and "NACK", compared ignoring case; every other text, "Offen" included, selects overviews
    /// that are not done.
    /// </summary>
    public static bool PasstArbeitsuebersichtZuFilter(MeshDateiArbeitsUebersicht uebersicht, string filter)
    {
        string normierterFilter = string.IsNullOrWhiteSpace(filter)
            ? "Offen"
            : filter.Trim();

        if (normierterFilter.Equals("Alle", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        bool erledigt = IstArbeitsuebersichtErledigt(uebersicht);

        if (normierterFilter.Equals("Erledigt", StringComparison.OrdinalIgnoreCase))
        {
            return erledigt;
        }

        if (normierterFilter.Equals("Fehler", StringComparison.OrdinalIgnoreCase))
        {
            // Matches a failure count or failure words in the status or action text, so an action
            // mentioning "Resume" also counts as an error entry.
            return uebersicht.GescheiterteChunks > 0
                || EnthaeltText(uebersicht.Status, "Fehler")
                || EnthaeltText(uebersicht.Status, "fehlgeschlagen")
                || EnthaeltText(uebersicht.NaechsteAktion, "Resume");
        }

        if (normierterFilter.Equals("NACK", StringComparison.OrdinalIgnoreCase))
        {
            return uebersicht.OffeneNackEintraege > 0
                || EnthaeltText(uebersicht.Status, "NACK")
                || EnthaeltText(uebersicht.NaechsteAktion, "NACK")
                || EnthaeltText(uebersicht.Meldung, "NACK");
        }

        return !erledigt;
    }

    /// <summary>
    /// Aggregates work overviews and resume checks into one restart verdict across all files; the
    /// status is chosen by priority from blocked, open NACK, resume ready and waiting, else "OK".
    /// </summary>
    public static MeshDateiWiederanlaufPruefung ErzeugeWiederanlaufPruefung(
        IEnumerable<MeshDateiArbeitsUebersicht> arbeitsuebersichten,
        IEnumerable<MeshDateiResumePruefung> resumePruefungen)
    {
        MeshDateiArbeitsUebersicht[] arbeitsArray = arbeitsuebersichten.ToArray();
        MeshDateiResumePruefung[] resumeArray = resumePruefungen.ToArray();

        // Distinct non-blank ids from both inputs, ignoring case, so a file listed in both counts
        // once.
        int dateiAnzahl = new[] { arbeitsArray.Select(eintrag => eintrag.DateiId), resumeArray.Select(pruefung => pruefung.DateiId) }
            .SelectMany(dateiId => dateiId)
            .Where(dateiId => !string.IsNullOrWhiteSpace(dateiId))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Count();
        int offeneNackDateien = arbeitsArray.Count(eintrag => eintrag.OffeneNackEintraege > 0);
        int offeneAusgangskorbEintraege = arbeitsArray.Sum(eintrag => Math.Max(0, eintrag.OffeneAusgangskorbEintraege));
        // Only resume checks with a known chunk count and an empty buffer count as missing a
        // buffer.
        int ohneSendepufferDateien = resumeArray.Count(pruefung => pruefung.ChunkAnzahl > 0 && pruefung.SendepufferChunks == 0);
        // Requiring buffered chunks keeps a file with an empty buffer, where every index is
        // missing, from also counting as a gap; it is counted only under ohneSendepufferDateien.
        int lueckenDateien = resumeArray.Count(pruefung =>
            pruefung.FehlendeSendepufferChunkIndizes.Count > 0 && pruefung.SendepufferChunks > 0);
        // Resume ready counts only files that can resume and still have open outbox chunks.
        int resumeBereitDateien = resumeArray.Count(pruefung => pruefung.ResumeMoeglich && pruefung.OffeneAusgangskorbChunks > 0);

        if (dateiAnzahl == 0)
        {
            return new MeshDateiWiederanlaufPruefung(
                0,
                0,
                0,
                0,
                0,
                0,
                "Leer",
                "keine",
                "Mesh-Datei-Wiederanlauf: keine gespeicherten Mesh-Dateien vorhanden.");
        }

        string status = "OK";
        string aktion = "keine";
        // Blocking conditions outrank everything else; within them a missing buffer decides the
        // action over missing chunks.
        if (ohneSendepufferDateien > 0 || lueckenDateien > 0)
        {
            status = "Blockiert";
            aktion = ohneSendepufferDateien > 0
                ? "Sendepuffer prüfen"
                : "lokale Chunks prüfen";
        }
        else if (offeneNackDateien > 0)
        {
            status = "NACK offen";
            aktion = "NACK abwarten";
        }
        else if (resumeBereitDateien > 0)
        {
            status = "Resume bereit";
            aktion = "Resume vorbereiten";
        }
        else if (offeneAusgangskorbEintraege > 0)
        {
            status = "Wartet";
            aktion = "ACK abwarten";
        }

        string meldung = $"Mesh-Datei-Wiederanlauf: {dateiAnzahl} Datei(en), {resumeBereitDateien} resumebereit, {offeneNackDateien} mit offenem NACK, {offeneAusgangskorbEintraege} offene Zustellung(en), {ohneSendepufferDateien} ohne Sendepuffer, {lueckenDateien} mit fehlenden lokalen Chunks.";

        return new MeshDateiWiederanlaufPruefung(
            dateiAnzahl,
            resumeBereitDateien,
            offeneNackDateien,
            offeneAusgangskorbEintraege,
            ohneSendepufferDateien,
            lueckenDateien,
            status,
            aktion,
            meldung);
    }

    /// <summary>
    /// Picks the first matching cause for one file, checked in a fixed order: expired TTL, retry
    /// limit, missing route, failed resume check, local RX gap, open deliveries, remaining
    /// failures, else no fault. Each result holds a severity, a title, a next action and two
    /// further labels; several texts come from FunkbrueckeFeldtestDiagnose.
    /// </summary>
    public static MeshDateiDiagnose ErzeugeArbeitsdiagnose(
        string dateiname,
        MeshDateiResumePruefung resumePruefung,
        IEnumerable<MeshAusgangskorbEintrag> ausgangskorbEintraege,
        bool routeBekannt,
        bool lokaleRxLueckeVorhanden)
    {
        string anzeigeName = string.IsNullOrWhiteSpace(dateiname) ? resumePruefung.Dateiname : dateiname.Trim();
        MeshAusgangskorbEintrag[] eintraege = ausgangskorbEintraege.ToArray();
        MeshAusgangskorbEintrag[] fehlgeschlagene = eintraege
            .Where(eintrag => eintrag.Status.Equals("fehlgeschlagen", StringComparison.OrdinalIgnoreCase))
            .ToArray();
        int offeneEintraege = eintraege.Count(MeshAusgangskorbRegeln.IstOffen);

        // Expiry is recognised only from the text of a failed entry's last message, containing
        // "TTL" or "abgelaufen" ignoring case.
        if (fehlgeschlagene.Any(eintrag => EnthaeltText(eintrag.LetzteMeldung, "TTL") || EnthaeltText(eintrag.LetzteMeldung, "abgelaufen")))
        {
            FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.TtlAbgelaufen);
            return new MeshDateiDiagnose(
                "Fehler",
                "TTL abgelaufen",
                hinweis.NaechsteAktion,
                "Resume vorbereiten",
                "TTL simulieren",
                $"Mesh-Datei {anzeigeName}: mindestens ein Chunk ist wegen abgelaufener Zeit-TTL fehlgeschlagen. {hinweis.Bedeutung}");
        }

        // Attempts at or above the allowed maximum, or a message mentioning "Zustellbestätigung",
        // mark the retry limit as the cause.
        if (fehlgeschlagene.Any(eintrag => eintrag.Sendeversuche >= eintrag.MaximaleSendeversuche
            || EnthaeltText(eintrag.LetzteMeldung, "Zustellbestätigung")))
        {
            FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.RetryLimit);
            return new MeshDateiDiagnose(
                "Fehler",
                "Versuchslimit erreicht",
                hinweis.NaechsteAktion,
                "Ausgangskorb prüfen",
                "ACK simulieren",
                $"Mesh-Datei {anzeigeName}: mindestens ein Chunk hat keine Mesh-Zustellbestätigung mehr bekommen. {hinweis.Bedeutung}");
        }

        // A missing route only matters when something is left to send, either an open entry or a
        // possible resume.
        if (!routeBekannt && (offeneEintraege > 0 || resumePruefung.ResumeMoeglich))
        {
            FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.KeineRoute);
            return new MeshDateiDiagnose(
                "Fehler",
                "Keine Route",
                hinweis.NaechsteAktion,
                "Mesh-Status simulieren",
                "Route simulieren",
                $"Mesh-Datei {anzeigeName}: aktuell ist keine Route zum Ziel bekannt. {hinweis.Bedeutung}");
        }

        // Resume refused: an empty buffer and missing chunks get their own hints; any other
        // refusal, such as a missing outbox status, reuses the resume check's own message.
        if (!resumePruefung.ResumeMoeglich)
        {
            if (resumePruefung.SendepufferChunks == 0)
            {
                FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.ResumeUnvollstaendig);
                return new MeshDateiDiagnose(
                    "Fehler",
                    "Sendepuffer fehlt",
                    hinweis.NaechsteAktion,
                    "Sendepuffer prüfen",
                    "Mesh-Neustart simulieren",
                    $"Mesh-Datei {anzeigeName}: lokale Wiederaufnahme ist ohne Datei-Sendepuffer nicht möglich. {hinweis.Bedeutung}");
            }

            if (resumePruefung.FehlendeSendepufferChunkIndizes.Count > 0)
            {
                FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(
                    FeldtestDiagnoseStoerung.ResumeUnvollstaendig,
                    $"fehlende Chunks {FormatiereChunkListe(resumePruefung.FehlendeSendepufferChunkIndizes)}.");
                return new MeshDateiDiagnose(
                    "Fehler",
                    "Lokale Chunks fehlen",
                    hinweis.NaechsteAktion,
                    "Sendepuffer prüfen",
                    "Mesh-Neustart simulieren",
                    $"Mesh-Datei {anzeigeName}: der Sendepuffer ist nicht vollständig. {hinweis.Bedeutung}");
            }

            return new MeshDateiDiagnose(
                "Hinweis",
                "Ausgangskorbstatus fehlt",
                "Mesh-Ausgangskorb neu laden oder Datei erneut über Mesh vorbereiten.",
                "Ausgangskorb laden",
                "Mesh-Neustart simulieren",
                resumePruefung.Meldung);
        }

        // Only reached when resume is possible, so a local receive gap is reported as a hint to
        // send a NACK.
        if (lokaleRxLueckeVorhanden)
        {
            FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.NackOffen);
            return new MeshDateiDiagnose(
                "Hinweis",
                "NACK möglich",
                hinweis.NaechsteAktion,
                "NACK vorbereiten",
                "RX-Lücke simulieren",
                $"Mesh-Datei {anzeigeName}: lokale RX-Lücke erkannt. {hinweis.Bedeutung}");
        }

        if (offeneEintraege > 0)
        {
            FunkbrueckeFeldtestDiagnoseHinweis hinweis = FunkbrueckeFeldtestDiagnose.ErzeugeHinweis(FeldtestDiagnoseStoerung.MeshAckFehlt);
            return new MeshDateiDiagnose(
                "OK",
                "Wartet auf ACK",
                hinweis.NaechsteAktion,
                "Ausgangskorb prüfen",
                "ACK simulieren",
                $"Mesh-Datei {anzeigeName}: {offeneEintraege} offene Mesh-Zustellung(en) im Ausgangskorb. {hinweis.Bedeutung}");
        }

        // Failures that matched neither the TTL nor the retry-limit rule end up here.
        if (fehlgeschlagene.Length > 0)
        {
            return new MeshDateiDiagnose(
                "Hinweis",
                "Fehler prüfen",
                "Fehlgeschlagene Chunks in der Detailansicht prüfen und gezielt wiederholen.",
                "Resume vorbereiten",
                "Fehler simulieren",
                $"Mesh-Datei {anzeigeName}: {fehlgeschlagene.Length} fehlgeschlagene Mesh-Zustellung(en).");
        }

        return new MeshDateiDiagnose(
            "OK",
            "Keine akute Störung",
            "Keine Aktion nötig.",
            "Status prüfen",
            "Keine",
            $"Mesh-Datei {anzeigeName}: keine offene Fehlerursache erkannt.");
    }

    /// <summary>
    /// Compares the counts seen in the transfer view, detail view and outbox with the resume check
    /// and names the first mismatch. The checks run in a fixed order: RX gap, missing buffer,
    /// missing outbox, refused resume, missing transfer, missing details, open outbox chunks; if
    /// none applies the type stays "Synchron".
    /// </summary>
    public static MeshDateiVerbundBilanz ErzeugeVerbundBilanz(
        string dateiname,
        MeshDateiResumePruefung resumePruefung,
        int transferEintraege,
        int detailEintraege,
        int ausgangskorbEintraege,
        bool lokaleRxLueckeVorhanden)
    {
        string anzeigeName = string.IsNullOrWhiteSpace(dateiname) ? resumePruefung.Dateiname : dateiname.Trim();
        int sendepufferChunks = resumePruefung.SendepufferChunks;
        int chunkAnzahl = resumePruefung.ChunkAnzahl;

        string typ = "Synchron";
        string meldung = "Auswahl ist abgeglichen; Status, Sendepuffer und Ausgangskorb passen zusammen.";
        string naechsteAktion = "Status prüfen";
        string bedienZiel = "Chunk";
        // The default selection lists the open chunk indices one-based, or "-" when there are
        // none.
        string bedienAuswahl = resumePruefung.OffeneChunkIndizes.Count > 0
            ? FormatiereChunkAuswahlFuerBedienung(resumePruefung.OffeneChunkIndizes)
            : "-";

        if (lokaleRxLueckeVorhanden)
        {
            typ = "RX-Lücke";
            meldung = "Datei-NACK aus der Arbeitsliste vorbereiten.";
            naechsteAktion = "NACK vorbereiten";
            bedienZiel = "RX-Lücke";
        }
        else if (sendepufferChunks == 0)
        {
            typ = "Sendepuffer fehlt";
            meldung = "Originaldatei erneut auswählen oder Gegenstation um Wiederholung bitten.";
            naechsteAktion = "Sendepuffer prüfen";
            bedienZiel = "Sendepuffer";
        }
        else if (ausgangskorbEintraege == 0)
        {
            typ = "Ausgangskorb fehlt";
            meldung = "Mesh-Datei erneut vorbereiten oder Ausgangskorb neu laden.";
            naechsteAktion = "Ausgangskorb laden";
            bedienZiel = "Ausgang";
        }
        else if (!resumePruefung.ResumeMoeglich)
        {
            typ = "Unvollständig";
            meldung = resumePruefung.FehlendeSendepufferChunkIndizes.Count > 0
                ? $"Fehlende lokale Chunks {FormatiereChunkListe(resumePruefung.FehlendeSendepufferChunkIndizes)} prüfen."
                : "Resume-Bereitschaft im Sendepuffer prüfen.";
            naechsteAktion = "Resume prüfen";
            bedienZiel = "Chunk";
            // When chunks are missing locally the selection switches to those indices so the user
            // acts on them instead of the open ones.
            bedienAuswahl = resumePruefung.FehlendeSendepufferChunkIndizes.Count > 0
                ? FormatiereChunkAuswahlFuerBedienung(resumePruefung.FehlendeSendepufferChunkIndizes)
                : bedienAuswahl;
        }
        else if (transferEintraege == 0)
        {
            typ = "Transfer fehlt";
            meldung = "Transferanzeige aus Ausgangskorb und Paketstatus aktualisieren.";
            naechsteAktion = "Transfer aktualisieren";
            bedienZiel = "Ausgang";
        }
        else if (detailEintraege == 0)
        {
            typ = "Details fehlen";
            meldung = "Detailansicht für die ausgewählte Mesh-Datei aktualisieren.";
            naechsteAktion = "Details aktualisieren";
            bedienZiel = "Details";
        }
        else if (resumePruefung.OffeneAusgangskorbChunks > 0)
        {
            naechsteAktion = "Offene Chunks prüfen";
            bedienZiel = "Ausgang";
        }

        // An unknown count shows as "?", e.g. "Sendepuffer 3/?" instead of "Sendepuffer 3/5".
        string chunkAnzahlText = chunkAnzahl <= 0 ? "?" : chunkAnzahl.ToString();
        string zusammenfassung = $"Datei {anzeigeName}: Sendepuffer {sendepufferChunks}/{chunkAnzahlText}, Ausgangskorb {ausgangskorbEintraege}, offen {resumePruefung.OffeneAusgangskorbChunks}, Transfer {transferEintraege}, Details {detailEintraege}.";

        return new MeshDateiVerbundBilanz(
            typ,
            zusammenfassung,
            meldung,
            naechsteAktion,
            bedienZiel,
            bedienAuswahl);
    }

    /// <summary>
    /// Drops negative indices, removes duplicates, sorts and shows one-based; "1, 3" uses the
    /// syntax WaehleChunksFuerWiederaufnahme accepts, so the text can be fed back as a selection.
    /// An empty result is "-".
    /// </summary>
    public static string FormatiereChunkAuswahlFuerBedienung(IEnumerable<int> chunkIndizes)
    {
        string[] anzeigeChunks = chunkIndizes
            .Where(index => index >= 0)
            .Distinct()
            .Order()
            .Select(index => (index + 1).ToString())
            .ToArray();

        return anzeigeChunks.Length > 0
            ? string.Join(", ", anzeigeChunks)
            : "-";
    }

    /// <summary>
    /// Checked in order: "RX-Lücke" only while the gap still exists, "Chunk" or "Ausgang" only with
    /// a buffer and an undelivered status, "NACK" while not delivered, else "Status prüfen".
    /// </summary>
    public static string BestimmeArbeitsdetailAktion(
        string typ,
        string status,
        bool lokaleRxLueckeVorhanden,
        bool sendepufferVorhanden)
    {
        if (typ.Equals("RX-Lücke", StringComparison.OrdinalIgnoreCase) && lokaleRxLueckeVorhanden)
        {
            return "NACK vorbereiten";
        }

        if ((typ.Equals("Chunk", StringComparison.OrdinalIgnoreCase) || typ.Equals("Ausgang", StringComparison.OrdinalIgnoreCase))
            && sendepufferVorhanden
            && !status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase))
        {
            return "Resume vorbereiten";
        }

        if (typ.Equals("NACK", StringComparison.OrdinalIgnoreCase)
            && !status.Equals("zugestellt", StringComparison.OrdinalIgnoreCase))
        {
            return "NACK verfolgen";
        }

        return "Status prüfen";
    }

    /// <summary>
    /// Both the outbox entry's own tag and the tag of its envelope must be "DateiChunk"; decode
    /// errors are discarded and the entry is returned with a null chunk, which callers filter out.
    /// </summary>
    private static (MeshAusgangskorbEintrag Eintrag, DateiChunkNutzlast? Chunk) DekodiereDateiChunkAusAusgangskorb(
        MeshAusgangskorbEintrag eintrag)
    {
        if (!eintrag.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase)
            || !VersucheDateiChunkDekodieren(eintrag.Weiterleitung, out DateiChunkNutzlast? chunk, out string _))
        {
            return (eintrag, null);
        }

        return (eintrag, chunk);
    }

    /// <summary>
    /// NACK counterpart: entries not tagged "DateiNack" or not decodable come back with a null
    /// request and are left out of the NACK groups.
    /// </summary>
    private static (MeshAusgangskorbEintrag Eintrag, DateiChunkAnforderung? Anforderung) DekodiereDateiNackAusAusgangskorb(
        MeshAusgangskorbEintrag eintrag)
    {
        if (!eintrag.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase)
            || !VersucheDateiNackDekodieren(eintrag.Weiterleitung, out DateiChunkAnforderung? anforderung, out string _))
        {
            return (eintrag, null);
        }

        return (eintrag, anforderung);
    }

    private static bool IstArbeitsuebersichtErledigt(MeshDateiArbeitsUebersicht uebersicht)
    {
        // Done needs a known count, full delivery, nothing open in chunks, outbox or NACKs, and a
        // status or action saying so; a file with zero chunks is never done.
        return uebersicht.ChunkAnzahl > 0
            && uebersicht.ZugestellteChunks >= uebersicht.ChunkAnzahl
            && uebersicht.OffeneChunks == 0
            && uebersicht.OffeneAusgangskorbEintraege == 0
            && uebersicht.OffeneNackEintraege == 0
            && (EnthaeltText(uebersicht.Status, "zugestellt") || uebersicht.NaechsteAktion.Equals("keine", StringComparison.OrdinalIgnoreCase));
    }

    private static bool EnthaeltText(string text, string suchtext)
    {
        // Case-insensitive substring test used by the filters and diagnoses.
        return text.Contains(suchtext, StringComparison.OrdinalIgnoreCase);
    }

    private static int BerechneProzent(int zaehler, int nenner)
    {
        // Math.Round rounds halves to even by default, so 1 of 8 (12.5) gives 12 and 2 of 3 gives
        // 67; the clamp keeps results within 0 to 100 and a zero or negative denominator gives 0.
        return nenner <= 0
            ? 0
            : (int)Math.Clamp(Math.Round((double)zaehler / nenner * 100.0), 0, 100);
    }

    private static string FormatiereChunkListe(IReadOnlyList<int> chunkIndizes)
    {
        // Shows indices one-based in the order given, keeping duplicates and negative values,
        // unlike FormatiereChunkAuswahlFuerBedienung; an empty list shows "-".
        return chunkIndizes.Count > 0
            ? string.Join(", ", chunkIndizes.Select(index => (index + 1).ToString()))
            : "-";
    }
}
