/*
 * Turns finished radio runs and stored field records into productive-use proofs, and picks a
 * transmission mode from those proofs. Stored records that pass the mesh check are mapped to
 * per-mode or per-station proofs. A single direct-QSO or mesh-hop run is checked step by step and
 * yields a proposal that is either valid or blocked with status text. Mode choice prefers the
 * fastest station-specific proof under a bitrate ceiling, then mode-wide proofs, then a confirmed
 * neighbour outbound path, and finally `Fb2NachbarModusAushandlung.BakeModus`. The acceptance
 * methods require both an outside evaluation and the proposal to pass.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2ProduktivnachweisPruefung
{
    /// <summary>
    /// Only records whose `Fb2FeldnachweisPruefung.Bewerte` result is mesh-capable are used, and
    /// each one expands into two station proofs, one per direction. Records with an unrecognised
    /// mode text produce none. The list is sorted newest first, with ties broken by counterpart
    /// callsign ignoring case. Example: one record A/B captured at time T yields an A -&gt; B entry
    /// and a B -&gt; A entry, both stamped T and sorted next to each other.
    /// </summary>
    public static IReadOnlyList<Fb2StationsProduktivNachweis> ErzeugeStationsNachweiseAusFeldnachweisen(IEnumerable<Fb2Feldnachweis> feldnachweise)
    {
        ArgumentNullException.ThrowIfNull(feldnachweise);
        return feldnachweise
            .Where(nachweis => Fb2FeldnachweisPruefung.Bewerte(nachweis).IstMeshTauglich)
            .SelectMany(ErzeugeStationsNachweiseAusFeldnachweis)
            .OrderByDescending(nachweis => nachweis.ErfasstAm)
            .ThenBy(nachweis => nachweis.Gegenstation, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    public static IReadOnlyList<Fb2ModusProduktivNachweis> ErzeugeAusFeldnachweisen(IEnumerable<Fb2Feldnachweis> feldnachweise)
    {
        ArgumentNullException.ThrowIfNull(feldnachweise);
        // Records whose mode text does not parse are dropped before grouping, so every group key
        // is a real mode. Within a group, direct QSO counts as confirmed if any record has result
        // `QsoBestaetigt`, and mesh hop counts if any record forms a neighbour link. Quelle joins
        // each record's `NachweisId`, or its `Quelle` when the id is blank, skipping blanks and
        // case-insensitive duplicates. Example: ids "N1" and "n1" collapse to "N1". The groups
        // come out slowest raw bitrate first.
        return feldnachweise
            .Where(nachweis => Fb2FeldnachweisPruefung.Bewerte(nachweis).IstMeshTauglich).Select(nachweis => new { Nachweis = nachweis, Modus = VersucheModus(nachweis.Modus) }).Where(eintrag => eintrag.Modus.HasValue)
            .GroupBy(eintrag => eintrag.Modus!.Value)
            .Select(gruppe => new Fb2ModusProduktivNachweis(
                gruppe.Key,
                DirektQsoBestaetigt: gruppe.Any(eintrag => eintrag.Nachweis.Ergebnis == Fb2FeldnachweisErgebnis.QsoBestaetigt),
                MeshHopBestaetigt: gruppe.Any(eintrag => Fb2FeldnachweisPruefung.ErzeugeNachbarlink(eintrag.Nachweis).IstNachbarlink),
                FeldnachweisVorhanden: true,
                Quelle: string.Join(", ", gruppe
                    .Select(eintrag => string.IsNullOrWhiteSpace(eintrag.Nachweis.NachweisId) ? eintrag.Nachweis.Quelle : eintrag.Nachweis.NachweisId)
                    .Where(quelle => !string.IsNullOrWhiteSpace(quelle))
                    .Distinct(StringComparer.OrdinalIgnoreCase))))
            .OrderBy(nachweis => Fb2ModusKatalog.Hole(nachweis.Modus).RohbitrateBitProSekunde)
            .ToArray();
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure decides the blocked message: the frame
    /// kind must be `Paket`, then the run must be complete, then it must be stored. `rxNachTxAktiv`
    /// and `keineManuellePtt` default to true, so a caller that omits them is judged only on
    /// `endeZuEndeVollstaendig`.
    /// </summary>
    public static Fb2ProduktivnachweisVorschlag ErzeugeAusDirektQso(
        Fb2Rahmen paketRahmen,
        bool endeZuEndeVollstaendig,
        bool feldnachweisGespeichert,
        string? quelle,
        bool rxNachTxAktiv = true,
        bool keineManuellePtt = true,
        double? snrDb = null,
        double? frequenzAbweichungHz = null,
        int paketverlustProzent = 0,
        int ackZeitMs = 0,
        DateTimeOffset? erfasstAm = null)
    {
        ArgumentNullException.ThrowIfNull(paketRahmen);
        if (paketRahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return Sperre("FB2-Produktivnachweis: kein Nutzpaket.", "Nur ein bestätigter FB2-Paketrahmen kann einen Direkt-QSO-Nachweis erzeugen.");
        }

        // All three flags must be true. Any single false value blocks the proof.
        if (!endeZuEndeVollstaendig || !rxNachTxAktiv || !keineManuellePtt)
        {
            return Sperre(
                "FB2-Produktivnachweis: Direkt-QSO unvollständig.",
                "Eigener TX, Gegenstations-RX, ACK-Rückweg, RX nach TX und Verzicht auf manuelle PTT müssen vollständig sein.");
        }

        if (!feldnachweisGespeichert)
        {
            return Sperre("FB2-Produktivnachweis: Feldnachweis fehlt.", "Der Lauf ist technisch passend, wurde aber noch nicht als Feldnachweis gespeichert.");
        }

        // The mode comes from the frame header rather than from a parameter, so the proof always
        // names the mode the packet was actually sent in.
        var modus = paketRahmen.Kopf.Modus;
        // When `quelle` is blank, the source falls back to "Direkt-QSO Sequenz n" built from the
        // header sequence number. Otherwise its whitespace is collapsed. The station proof reuses
        // this exact text.
        var modusNachweis = new Fb2ModusProduktivNachweis(
            modus,
            DirektQsoBestaetigt: true,
            MeshHopBestaetigt: false,
            FeldnachweisVorhanden: true,
            Quelle: Bereinige(quelle, $"Direkt-QSO Sequenz {paketRahmen.Kopf.Sequenznummer}"));
        // Both callsigns are normalised, so a blank sender or receiver appears as UNBEKANNT. The
        // Detail text further down prints the raw header values instead.
        var richtung = Normalisiere(paketRahmen.Kopf.Absender) + " -> " + Normalisiere(paketRahmen.Kopf.Empfaenger);
        // Loss is clamped to 0..100 and ACK time to 0..60000 ms. For example, -5 becomes 0 and
        // 70000 becomes 60000. A missing capture time becomes the current UTC time at the moment
        // of the call.
        var stationsNachweis = new Fb2StationsProduktivNachweis(
            EigeneStation: Normalisiere(paketRahmen.Kopf.Absender),
            Gegenstation: Normalisiere(paketRahmen.Kopf.Empfaenger),
            Richtung: richtung,
            Modus: modus,
            DirektQsoBestaetigt: true,
            MeshHopBestaetigt: false,
            FeldnachweisVorhanden: true,
            SnrDb: snrDb,
            FrequenzAbweichungHz: frequenzAbweichungHz,
            PaketverlustProzent: Math.Clamp(paketverlustProzent, 0, 100),
            AckZeitMs: Math.Clamp(ackZeitMs, 0, 60_000),
            ErfasstAm: erfasstAm ?? DateTimeOffset.UtcNow,
            Quelle: modusNachweis.Quelle);

        return new Fb2ProduktivnachweisVorschlag(
            IstGueltig: true,
            Nachweis: modusNachweis,
            StationsNachweis: stationsNachweis,
            Status: $"FB2-Produktivnachweis: Direkt-QSO {Fb2ModusKatalog.Hole(modus).AnzeigeName} gültig.",
            Detail: $"{paketRahmen.Kopf.Absender} -> {paketRahmen.Kopf.Empfaenger}, Sequenz {paketRahmen.Kopf.Sequenznummer}, CRC {paketRahmen.Kopf.NutzdatenPruefsumme:X4}, RX nach TX aktiv, keine manuelle PTT.",
            NaechsteAktion: "Modus für Direktbetrieb als feldbestätigt verwenden.");
    }

    /// <summary>
    /// Unlike the direct variant, this does not check the frame kind. A blocked result needs only a
    /// missing forward, a missing end-to-end ACK, or an unstored record, checked in that order.
    /// </summary>
    public static Fb2ProduktivnachweisVorschlag ErzeugeAusMeshHop(
        Fb2Rahmen meshRahmen,
        bool hopWeitergeleitet,
        bool endeZuEndeAckEmpfangen,
        bool feldnachweisGespeichert,
        string? quelle,
        string? naechsterHop = null,
        double? snrDb = null,
        double? frequenzAbweichungHz = null,
        int paketverlustProzent = 0,
        int ackZeitMs = 0,
        DateTimeOffset? erfasstAm = null)
    {
        ArgumentNullException.ThrowIfNull(meshRahmen);
        if (!hopWeitergeleitet || !endeZuEndeAckEmpfangen)
        {
            return Sperre("FB2-Produktivnachweis: Mesh-Hop unvollständig.", "Hop-Weiterleitung und Ende-zu-Ende-ACK müssen bestätigt sein.");
        }

        if (!feldnachweisGespeichert)
        {
            return Sperre("FB2-Produktivnachweis: Mesh-Feldnachweis fehlt.", "Der Mesh-Hop darf erst nach gespeichertem Feldnachweis produktiv zählen.");
        }

        var modus = meshRahmen.Kopf.Modus;
        // The counterpart is the next hop when one is given, otherwise the header receiver.
        // Example: a frame A -> C with `naechsterHop` "b" gives counterpart B and direction "A ->
        // B", assuming normalisation upper-cases.
        var gegenstation = Normalisiere(string.IsNullOrWhiteSpace(naechsterHop) ? meshRahmen.Kopf.Empfaenger : naechsterHop);
        var modusNachweis = new Fb2ModusProduktivNachweis(
            modus,
            DirektQsoBestaetigt: false,
            MeshHopBestaetigt: true,
            FeldnachweisVorhanden: true,
            Quelle: Bereinige(quelle, $"Mesh-Hop Sequenz {meshRahmen.Kopf.Sequenznummer}"));
        var richtung = Normalisiere(meshRahmen.Kopf.Absender) + " -> " + gegenstation;
        var stationsNachweis = new Fb2StationsProduktivNachweis(
            EigeneStation: Normalisiere(meshRahmen.Kopf.Absender),
            Gegenstation: gegenstation,
            Richtung: richtung,
            Modus: modus,
            DirektQsoBestaetigt: false,
            MeshHopBestaetigt: true,
            FeldnachweisVorhanden: true,
            SnrDb: snrDb,
            FrequenzAbweichungHz: frequenzAbweichungHz,
            PaketverlustProzent: Math.Clamp(paketverlustProzent, 0, 100),
            AckZeitMs: Math.Clamp(ackZeitMs, 0, 60_000),
            ErfasstAm: erfasstAm ?? DateTimeOffset.UtcNow,
            Quelle: modusNachweis.Quelle);

        return new Fb2ProduktivnachweisVorschlag(
            IstGueltig: true,
            Nachweis: modusNachweis,
            StationsNachweis: stationsNachweis,
            Status: $"FB2-Produktivnachweis: Mesh-Hop {Fb2ModusKatalog.Hole(modus).AnzeigeName} gültig.",
            Detail: $"{meshRahmen.Kopf.Absender} -> {gegenstation}, Sequenz {meshRahmen.Kopf.Sequenznummer}, Hop bestätigt und Ende-zu-Ende-ACK empfangen.",
            NaechsteAktion: "Modus für Mesh-Hop als feldbestätigt verwenden.");
    }

    /// <summary>
    /// A candidate must be stored, have at least one confirmation, and have a raw bitrate no higher
    /// than that of `maximalModus`. The fastest candidate wins. Because the ordering is stable,
    /// equal bitrates keep input order and the first one is taken. Example: with a ceiling of 1200
    /// and proofs at 300, 1200 and 2400, the 1200 proof is chosen.
    /// </summary>
    public static Fb2NachweisgestuetzteModuswahl WaehleModus(
        string zielRufzeichen,
        Fb2UebertragungsModus maximalModus,
        Fb2NachbarModusStand nachbarstand,
        IEnumerable<Fb2ModusProduktivNachweis> nachweise)
    {
        ArgumentNullException.ThrowIfNull(nachweise);
        var maximalBitrate = Fb2ModusKatalog.Hole(maximalModus).RohbitrateBitProSekunde;
        var bester = nachweise
            .Where(nachweis => nachweis.FeldnachweisVorhanden
                && (nachweis.DirektQsoBestaetigt || nachweis.MeshHopBestaetigt)
                && Fb2ModusKatalog.Hole(nachweis.Modus).RohbitrateBitProSekunde <= maximalBitrate)
            .OrderByDescending(nachweis => Fb2ModusKatalog.Hole(nachweis.Modus).RohbitrateBitProSekunde)
            .FirstOrDefault();
        if (bester is not null)
        {
            var anzeige = Fb2ModusKatalog.Hole(bester.Modus).AnzeigeName;
            return new Fb2NachweisgestuetzteModuswahl(
                bester.Modus,
                Feldbestaetigt: true,
                Status: $"FB2-Moduswahl: {anzeige} feldbestätigt.",
                Detail: $"{Normalisiere(zielRufzeichen)} nutzt schnellsten gespeicherten Produktivnachweis: {bester.Quelle}.",
                NaechsteAktion: "Modus verwenden und während des Betriebs weiter nach SNR, Fehlern und ACK-Zeit überwachen.");
        }

        // The second tier is a confirmed outbound path from the neighbour state, held to the same
        // bitrate ceiling but reported as not field-confirmed.
        var hop = Fb2NachbarModusLerner.ErmittleBestaetigtenHinweg(nachbarstand);
        if (hop.HasValue && Fb2ModusKatalog.Hole(hop.Value).RohbitrateBitProSekunde <= maximalBitrate)
        {
            var anzeige = Fb2ModusKatalog.Hole(hop.Value).AnzeigeName;
            return new Fb2NachweisgestuetzteModuswahl(
                hop.Value,
                Feldbestaetigt: false,
                Status: $"FB2-Moduswahl: {anzeige} aus Nachbarstand.",
                Detail: $"{Normalisiere(zielRufzeichen)} hat einen bestätigten Hinweg, aber noch keinen gespeicherten Produktivnachweis.",
                NaechsteAktion: "Modus vorsichtig nutzen und nach erfolgreichem Lauf Feldnachweis speichern.");
        }

        // The last tier returns the beacon mode without comparing it against the ceiling.
        return new Fb2NachweisgestuetzteModuswahl(
            Fb2NachbarModusAushandlung.BakeModus,
            Feldbestaetigt: false,
            Status: "FB2-Moduswahl: Rückfall auf 2-FSK robust.",
            Detail: $"{Normalisiere(zielRufzeichen)} hat keinen passenden Produktivnachweis und keinen bestätigten Hinweg.",
            NaechsteAktion: "Mit 2-FSK robust starten, Modusprobe abwarten und danach hochschalten.");
    }

    /// <summary>
    /// This station-specific choice matches own and target callsigns after normalisation, ignoring
    /// case. A null `eigeneStation` becomes UNBEKANNT and then matches only proofs stored with that
    /// own station. Ties on bitrate go to lower packet loss, then to shorter ACK time.
    /// </summary>
    public static Fb2NachweisgestuetzteModuswahl WaehleModus(
        string? eigeneStation,
        string zielRufzeichen,
        Fb2UebertragungsModus maximalModus,
        Fb2NachbarModusStand nachbarstand,
        IEnumerable<Fb2StationsProduktivNachweis> stationsNachweise,
        IEnumerable<Fb2ModusProduktivNachweis> modusNachweise)
    {
        ArgumentNullException.ThrowIfNull(stationsNachweise);
        ArgumentNullException.ThrowIfNull(modusNachweise);
        var eigene = Normalisiere(eigeneStation);
        var ziel = Normalisiere(zielRufzeichen);
        var maximalBitrate = Fb2ModusKatalog.Hole(maximalModus).RohbitrateBitProSekunde;
        var bester = stationsNachweise
            .Where(nachweis => nachweis.FeldnachweisVorhanden
                && (nachweis.DirektQsoBestaetigt || nachweis.MeshHopBestaetigt)
                && nachweis.EigeneStation.Equals(eigene, StringComparison.OrdinalIgnoreCase)
                && nachweis.Gegenstation.Equals(ziel, StringComparison.OrdinalIgnoreCase)
                && Fb2ModusKatalog.Hole(nachweis.Modus).RohbitrateBitProSekunde <= maximalBitrate)
            .OrderByDescending(nachweis => Fb2ModusKatalog.Hole(nachweis.Modus).RohbitrateBitProSekunde)
            .ThenBy(nachweis => nachweis.PaketverlustProzent)
            .ThenBy(nachweis => nachweis.AckZeitMs)
            .FirstOrDefault();
        if (bester is not null)
        {
            var anzeige = Fb2ModusKatalog.Hole(bester.Modus).AnzeigeName;
            return new Fb2NachweisgestuetzteModuswahl(
                bester.Modus,
                Feldbestaetigt: true,
                Status: $"FB2-Moduswahl: {anzeige} für {ziel} feldbestätigt.",
                Detail: $"{bester.Richtung}; Quelle {bester.Quelle}; SNR {FormatiereDb(bester.SnrDb)}, Offset {FormatiereHz(bester.FrequenzAbweichungHz)}, Verlust {bester.PaketverlustProzent} %, ACK {bester.AckZeitMs} ms.",
                NaechsteAktion: "Stationsbezogenen Modus verwenden und bei Fehlern sofort herunterschalten.");
        }

        // Without a station match, it falls back to the mode-wide overload with the normalised
        // target. It keeps that result and prefixes its Detail to explain that no station-specific
        // proof existed.
        var rueckfall = WaehleModus(ziel, maximalModus, nachbarstand, modusNachweise);
        return rueckfall with { Detail = $"{ziel}: kein stationsbezogener Produktivnachweis vorhanden. {rueckfall.Detail}" };
    }

    /// <summary>
    /// Builds the per-packet display from the header sequence, sender and receiver plus the chosen
    /// mode. The choice's Detail is appended, so the display carries its reasoning.
    /// </summary>
    public static Fb2PaketModusAnzeige ErzeugePaketAnzeige(Fb2Rahmen rahmen, Fb2NachweisgestuetzteModuswahl moduswahl)
    {
        ArgumentNullException.ThrowIfNull(rahmen);
        ArgumentNullException.ThrowIfNull(moduswahl);
        var anzeige = Fb2ModusKatalog.Hole(moduswahl.Modus).AnzeigeName;
        var feldstatus = moduswahl.Feldbestaetigt ? "feldbestätigt" : "noch ohne Feldnachweis";
        return new Fb2PaketModusAnzeige(
            moduswahl.Modus,
            moduswahl.Feldbestaetigt,
            $"TX Sequenz {rahmen.Kopf.Sequenznummer}: {anzeige}, {feldstatus}.",
            $"{rahmen.Kopf.Absender} -> {rahmen.Kopf.Empfaenger}; {moduswahl.Detail}");
    }

    /// <summary>
    /// The end-to-end evaluation supplies both the completeness flag and the RX-after-TX and PTT
    /// flags. SNR, offset, loss and ACK time stay at their defaults, and the capture time is "now".
    /// The combined Detail always concatenates both details. When the run is not valid, the next
    /// action comes from the proposal.
    /// </summary>
    public static Fb2DirektProduktivAbnahme BewerteDirektProduktivlauf(Fb2DirektEndeZuEndeLage lage, bool feldnachweisGespeichert, string? quelle)
    {
        var endeZuEnde = Fb2DirektEndeZuEndePruefung.Bewerte(lage);
        var produktivnachweis = ErzeugeAusDirektQso(
            lage.PaketRahmen,
            endeZuEnde.IstVollstaendig,
            feldnachweisGespeichert,
            quelle,
            lage.StationARxNachTxWiederAktiv,
            lage.KeineManuellePtt);
        var gueltig = endeZuEnde.IstVollstaendig && produktivnachweis.IstGueltig;
        return new Fb2DirektProduktivAbnahme(
            gueltig,
            endeZuEnde,
            produktivnachweis,
            gueltig ? "FB2-Direktlauf produktiv nachgewiesen." : "FB2-Direktlauf noch nicht produktiv nachgewiesen.",
            endeZuEnde.Detail + " " + produktivnachweis.Detail,
            gueltig ? "Produktivnachweis in Funktionsmatrix übernehmen." : produktivnachweis.NaechsteAktion);
    }

    public static Fb2MeshProduktivAbnahme BewerteMeshProduktivlauf(
        IEnumerable<string> stationenkette,
        IEnumerable<Fb2Feldnachweis> feldnachweise,
        Fb2Rahmen meshRahmen,
        bool hopWeitergeleitet,
        bool endeZuEndeAckEmpfangen,
        string? quelle)
    {
        // The route check allows at most 6 hops. Its release flag is passed as
        // `feldnachweisGespeichert`, so a route that is not released blocks the hop proposal with
        // the missing-record message.
        var feldnachweis = Fb2MeshRoutenFeldnachweisPruefung.Bewerte(stationenkette, feldnachweise, maximaleHops: 6);
        var produktivnachweis = ErzeugeAusMeshHop(
            meshRahmen,
            hopWeitergeleitet,
            endeZuEndeAckEmpfangen,
            feldnachweis.IstFreigegeben,
            quelle);
        var gueltig = feldnachweis.IstFreigegeben && produktivnachweis.IstGueltig;
        return new Fb2MeshProduktivAbnahme(
            gueltig,
            feldnachweis,
            produktivnachweis,
            gueltig ? "FB2-Meshlauf produktiv nachgewiesen." : "FB2-Meshlauf noch nicht produktiv nachgewiesen.",
            feldnachweis.Detail + " " + produktivnachweis.Detail,
            gueltig ? "Produktivnachweis in Funktionsmatrix und Mesh-Moduswahl übernehmen." : produktivnachweis.NaechsteAktion);
    }

    /// <summary>
    /// This is the shared blocked proposal. Both proofs are null, so callers must check
    /// `IstGueltig` before reading them, and every block carries the same next action.
    /// </summary>
    private static Fb2ProduktivnachweisVorschlag Sperre(string status, string detail)
    {
        return new Fb2ProduktivnachweisVorschlag(
            IstGueltig: false,
            Nachweis: null,
            StationsNachweis: null,
            Status: status,
            Detail: detail,
            NaechsteAktion: "Erst vollständigen Funklauf mit gespeichertem Feldnachweis abschließen.");
    }

    /// <summary>
    /// A lazy iterator. Each record yields a forward entry that counts as both direct QSO and mesh
    /// hop, and a reverse entry that counts only as mesh hop. Field records carry no link metrics,
    /// so SNR and offset are null and loss and ACK time are zero. Ranking by loss or ACK time
    /// therefore cannot separate these entries.
    /// </summary>
    private static IEnumerable<Fb2StationsProduktivNachweis> ErzeugeStationsNachweiseAusFeldnachweis(Fb2Feldnachweis nachweis)
    {
        var modusText = VersucheModus(nachweis.Modus);
        if (!modusText.HasValue)
        {
            yield break;
        }

        var modus = modusText.Value;
        var eigeneStation = Normalisiere(nachweis.EigeneStation);
        var gegenstation = Normalisiere(nachweis.Gegenstation);
        var quelle = string.IsNullOrWhiteSpace(nachweis.NachweisId) ? nachweis.Quelle : nachweis.NachweisId;
        yield return new Fb2StationsProduktivNachweis(
            EigeneStation: eigeneStation,
            Gegenstation: gegenstation,
            Richtung: eigeneStation + " -> " + gegenstation,
            Modus: modus,
            DirektQsoBestaetigt: true,
            MeshHopBestaetigt: true,
            FeldnachweisVorhanden: true,
            SnrDb: null,
            FrequenzAbweichungHz: null,
            PaketverlustProzent: 0,
            AckZeitMs: 0,
            ErfasstAm: nachweis.ErfasstAm,
            Quelle: quelle);
        yield return new Fb2StationsProduktivNachweis(
            EigeneStation: gegenstation,
            Gegenstation: eigeneStation,
            Richtung: gegenstation + " -> " + eigeneStation,
            Modus: modus,
            DirektQsoBestaetigt: false,
            MeshHopBestaetigt: true,
            FeldnachweisVorhanden: true,
            SnrDb: null,
            FrequenzAbweichungHz: null,
            PaketverlustProzent: 0,
            AckZeitMs: 0,
            ErfasstAm: nachweis.ErfasstAm,
            Quelle: quelle);
    }

    /// <summary>
    /// The trimmed text is compared, ignoring case, against each catalogue entry's short name,
    /// display name and enum name. The first entry in catalogue order that matches wins. Blank or
    /// unmatched text returns null, which callers treat as "skip this record".
    /// </summary>
    private static Fb2UebertragungsModus? VersucheModus(string modusText)
    {
        if (string.IsNullOrWhiteSpace(modusText))
        {
            return null;
        }

        var bereinigt = modusText.Trim();
        return Fb2ModusKatalog.Alle.FirstOrDefault(definition =>
            definition.Kurzname.Equals(bereinigt, StringComparison.OrdinalIgnoreCase) ||
            definition.AnzeigeName.Equals(bereinigt, StringComparison.OrdinalIgnoreCase) ||
            definition.Modus.ToString().Equals(bereinigt, StringComparison.OrdinalIgnoreCase))?.Modus;
    }

    /// <summary>
    /// Splitting with a null separator breaks on any whitespace, and removing empty entries
    /// collapses runs. Example: "  a \t b " becomes "a b". Blank input returns the fallback text
    /// unchanged.
    /// </summary>
    private static string Bereinige(string? text, string ersatz)
    {
        return string.IsNullOrWhiteSpace(text)
            ? ersatz
            : string.Join(" ", text.Trim().Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>
    /// Delegates to `StationsProfilPruefung` and replaces a blank result with UNBEKANNT. Directions
    /// and comparisons therefore never contain an empty callsign.
    /// </summary>
    private static string Normalisiere(string? rufzeichen)
    {
        var normalisiert = StationsProfilPruefung.NormalisiereRufzeichen(rufzeichen);
        return string.IsNullOrWhiteSpace(normalisiert) ? "UNBEKANNT" : normalisiert;
    }

    /// <summary>
    /// Formats with one decimal using the current culture, so 12.345 becomes "12.3 dB". A null
    /// value yields "unbekannt", and `FormatiereHz` below does the same with Hz.
    /// </summary>
    private static string FormatiereDb(double? wert) => wert is null ? "unbekannt" : $"{wert.Value:0.0} dB";

    private static string FormatiereHz(double? wert) => wert is null ? "unbekannt" : $"{wert.Value:0.0} Hz";
}
