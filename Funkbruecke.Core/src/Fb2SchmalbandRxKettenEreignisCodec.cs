/*
 * Combines four RX stage results (handover, lab acceptance, shadow acceptance and processing
 * candidate) into one chain event. The first failing stage, checked in a fixed order, sets the
 * event's status, message, next action and flags. The code also builds one measure per stage,
 * sorts them by priority, derives a summary report from them, and seals each measure, the report
 * and the event with a CRC-16 over length-prefixed big-endian bytes. Measures must exist before
 * the report, and both before the event checksum, because each later checksum covers the earlier
 * ones. PruefeEreignis rebuilds the event from its four stored inputs and accepts it only if every
 * derived field matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Stateless and fully static, so concurrent calls share nothing except the inputs they are given.
/// </summary>
public static class Fb2SchmalbandRxKettenEreignisCodec
{
    /// <summary>
    /// Throws ArgumentNullException for any null argument. Otherwise the if/else chain picks the
    /// first matching case, so earlier stages win. For example, with both lab and shadow acceptance
    /// invalid the status is "Sperre RXL" and istSchattenAbweichung stays false. The measures are
    /// still built for all four stages regardless of which branch was taken.
    /// </summary>
    public static Fb2SchmalbandRxKettenEreignis ErzeugeEreignis(
        Fb2SchmalbandRxUebergabe rxUebergabe,
        Fb2SchmalbandRxLaborAnnahme rxLaborAnnahme,
        Fb2SchmalbandRxSchattenAnnahme rxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat rxVerarbeitungsKandidat)
    {
        ArgumentNullException.ThrowIfNull(rxUebergabe);
        ArgumentNullException.ThrowIfNull(rxLaborAnnahme);
        ArgumentNullException.ThrowIfNull(rxSchattenAnnahme);
        ArgumentNullException.ThrowIfNull(rxVerarbeitungsKandidat);

        string naechsteAktion;
        string meldung;
        string status;
        bool istSperre = false;
        bool istSchattenAbweichung = false;
        bool istKandidatenVergleichEreignis = false;
        bool istKandidatenVergleichAbweichung = false;
        bool istUebergabeBereit = false;
        // Read once before branching because both the RXS branch and the measure list need the
        // comparison and its deviation result.
        var kandidatenVergleich = rxSchattenAnnahme.QuellAuswahl.KandidatenVergleich;
        var kandidatenVergleichHatAbweichung = HatKandidatenVergleichAbweichungen(kandidatenVergleich);

        if (!rxUebergabe.IstBereit)
        {
            status = "Sperre RX";
            meldung = $"RX-Übergabe gesperrt: {rxUebergabe.Hinweis}";
            naechsteAktion = "SB-R-Rundlauf und vorgelagerte Stufen prüfen.";
            istSperre = true;
        }
        else if (!rxLaborAnnahme.IstGueltig)
        {
            status = "Sperre RXL";
            meldung = $"RX-Laborannahme gesperrt: {rxLaborAnnahme.Meldung}";
            naechsteAktion = "FB2-Rahmenkandidat oder Laborpayload prüfen.";
            istSperre = true;
        }
        else if (!rxSchattenAnnahme.IstGueltig)
        {
            status = "Sperre RSH";
            meldung = $"RX-Schattenannahme gesperrt: {rxSchattenAnnahme.Meldung}";
            naechsteAktion = "Audio-RX-Kandidat mit Loopback-Referenz vergleichen; aktive RX-Übergabe bleibt gesperrt.";
            istSperre = true;
            istSchattenAbweichung = true;
        }
        else if (kandidatenVergleichHatAbweichung)
        {
            status = "Sperre RXS";
            meldung = $"RX-Kandidatenvergleich gesperrt: {kandidatenVergleich.Sperrgrund}";
            naechsteAktion = "Audio-RX-, RDF- und Loopback-Kandidaten prüfen; aktive RX-Übergabe bleibt beim Loopback-Laborpfad.";
            istSperre = true;
            istKandidatenVergleichEreignis = true;
            istKandidatenVergleichAbweichung = true;
        }
        else if (!rxVerarbeitungsKandidat.IstGueltig)
        {
            status = "Sperre RXP";
            meldung = $"RX-Verarbeitungskandidat gesperrt: {rxVerarbeitungsKandidat.Meldung}";
            naechsteAktion = "Übergabekandidat nicht in die FB2-RX-Verarbeitung übernehmen.";
            istSperre = true;
        }
        else if (rxVerarbeitungsKandidat.IstBereit && rxVerarbeitungsKandidat.Rahmen is not null)
        {
            status = "Bereit";
            meldung = $"{rxVerarbeitungsKandidat.Meldung} Schattenannahme ist deckungsgleich.";
            naechsteAktion = "Kontrollierte Übergabe an die bestehende FB2-RX-Verarbeitung möglich.";
            istUebergabeBereit = true;
        }
        else
        {
            // Covers a valid candidate that is not ready, or is ready without a frame. A
            // comparison that is not fully congruent but has no deviation yields a hint: it sets
            // the comparison-event flag but not the deviation flag and is not a lock.
            if (!kandidatenVergleich.IstVollstaendigDeckungsgleich)
            {
                status = "Hinweis RXS";
                meldung = $"RX-Kandidatenvergleich offen: {kandidatenVergleich.Sperrgrund}";
                naechsteAktion = "Auf vergleichbare Audio-RX- und RDF-Diagnosedaten warten; Loopback bleibt Referenzpfad.";
                istKandidatenVergleichEreignis = true;
            }
            else
            {
                status = "Geprüft";
                meldung = "SB-R-RX-Kette geprüft: Laborpayload enthält keinen FB2-Rahmen für die Übergabe; Schattenannahme ist deckungsgleich.";
                naechsteAktion = "Auf echten FB2-Rahmen oder späteren SB-R-Audio-RX warten.";
            }
        }

        // Built from all four stages independently of the chosen branch, so the report can
        // disagree with the event status. For example, a valid but not-ready candidate gives event
        // status "Geprüft" while its RXP measure is a hint.
        var massnahmen = ErzeugeMassnahmen(
            rxLaborAnnahme,
            rxSchattenAnnahme,
            rxVerarbeitungsKandidat,
            kandidatenVergleich,
            kandidatenVergleichHatAbweichung);
        // The report needs the finished measures because it counts their flags and embeds their
        // checksums in its short text.
        var pruefbericht = ErzeugePruefbericht(status, meldung, naechsteAktion, istSperre, istUebergabeBereit, massnahmen);

        return new Fb2SchmalbandRxKettenEreignis(
            rxUebergabe,
            rxLaborAnnahme,
            rxSchattenAnnahme,
            rxVerarbeitungsKandidat,
            status,
            meldung,
            naechsteAktion,
            istSperre,
            istSchattenAbweichung,
            istKandidatenVergleichEreignis,
            istKandidatenVergleichAbweichung,
            istUebergabeBereit,
            massnahmen,
            pruefbericht,
            BerechneEreignisPruefsumme(
                rxUebergabe,
                rxLaborAnnahme,
                rxSchattenAnnahme,
                rxVerarbeitungsKandidat,
                status,
                meldung,
                naechsteAktion,
                istSperre,
                istSchattenAbweichung,
                istKandidatenVergleichEreignis,
                istKandidatenVergleichAbweichung,
                istUebergabeBereit,
                massnahmen,
                pruefbericht));
    }

    /// <summary>
    /// Returns false instead of throwing for a null event or any null part. A stored event is
    /// accepted only if rebuilding from its four inputs reproduces every string, flag, measure,
    /// report and checksum exactly.
    /// </summary>
    public static bool PruefeEreignis(Fb2SchmalbandRxKettenEreignis ereignis)
    {
        if (ereignis is null ||
            ereignis.RxUebergabe is null ||
            ereignis.RxLaborAnnahme is null ||
            ereignis.RxSchattenAnnahme is null ||
            ereignis.RxVerarbeitungsKandidat is null ||
            ereignis.Massnahmen is null ||
            ereignis.Pruefbericht is null)
        {
            return false;
        }

        // Only argument, format and overflow exceptions are mapped to false; any other exception
        // propagates to the caller.
        try
        {
            var aktuell = ErzeugeEreignis(
                ereignis.RxUebergabe,
                ereignis.RxLaborAnnahme,
                ereignis.RxSchattenAnnahme,
                ereignis.RxVerarbeitungsKandidat);

            return ereignis.Status == aktuell.Status &&
                   ereignis.Meldung == aktuell.Meldung &&
                   ereignis.NaechsteAktion == aktuell.NaechsteAktion &&
                   ereignis.IstSperre == aktuell.IstSperre &&
                   ereignis.IstSchattenAbweichung == aktuell.IstSchattenAbweichung &&
                   ereignis.IstKandidatenVergleichEreignis == aktuell.IstKandidatenVergleichEreignis &&
                   ereignis.IstKandidatenVergleichAbweichung == aktuell.IstKandidatenVergleichAbweichung &&
                   ereignis.IstUebergabeBereit == aktuell.IstUebergabeBereit &&
                   MassnahmenSindGleich(ereignis.Massnahmen, aktuell.Massnahmen) &&
                   ereignis.Pruefbericht == aktuell.Pruefbericht &&
                   ereignis.EreignisPruefsumme == aktuell.EreignisPruefsumme;
        }
        catch (Exception ex) when (ex is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Byte layout: five 16-bit input checksums, five flag bytes, three length-prefixed texts, the
    /// measure count, each measure checksum, then the report checksum. Nested objects contribute
    /// only through their own checksums, so they change this value only when their checksum
    /// changes.
    /// </summary>
    private static ushort BerechneEreignisPruefsumme(
        Fb2SchmalbandRxUebergabe rxUebergabe,
        Fb2SchmalbandRxLaborAnnahme rxLaborAnnahme,
        Fb2SchmalbandRxSchattenAnnahme rxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat rxVerarbeitungsKandidat,
        string status,
        string meldung,
        string naechsteAktion,
        bool istSperre,
        bool istSchattenAbweichung,
        bool istKandidatenVergleichEreignis,
        bool istKandidatenVergleichAbweichung,
        bool istUebergabeBereit,
        IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> massnahmen,
        Fb2SchmalbandRxPruefbericht pruefbericht)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, rxUebergabe.UebergabePruefsumme);
        SchreibeUInt16(daten, rxLaborAnnahme.AnnahmePruefsumme);
        SchreibeUInt16(daten, rxSchattenAnnahme.SchattenPruefsumme);
        SchreibeUInt16(daten, rxVerarbeitungsKandidat.KandidatPruefsumme);
        // The comparison checksum is hashed separately, even though the comparison sits inside the
        // shadow acceptance.
        SchreibeUInt16(daten, rxSchattenAnnahme.QuellAuswahl.KandidatenVergleich.VergleichPruefsumme);
        daten.Add((byte)(istSperre ? 1 : 0));
        daten.Add((byte)(istSchattenAbweichung ? 1 : 0));
        daten.Add((byte)(istKandidatenVergleichEreignis ? 1 : 0));
        daten.Add((byte)(istKandidatenVergleichAbweichung ? 1 : 0));
        daten.Add((byte)(istUebergabeBereit ? 1 : 0));
        SchreibeText(daten, status);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);
        // The count prefix keeps lists of different lengths from producing the same byte run.
        SchreibeInt32(daten, massnahmen.Count);
        foreach (var massnahme in massnahmen)
        {
            SchreibeUInt16(daten, massnahme.MassnahmePruefsumme);
        }
        SchreibeUInt16(daten, pruefbericht.BerichtPruefsumme);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Each measure built in this code sets at most one of the three flags, so the four counts
    /// always add up to the number of measures, which is four here.
    /// </summary>
    private static Fb2SchmalbandRxPruefbericht ErzeugePruefbericht(
        string ereignisStatus,
        string ereignisMeldung,
        string ereignisNaechsteAktion,
        bool istSperre,
        bool istUebergabeBereit,
        IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> massnahmen)
    {
        var sperren = massnahmen.Count(massnahme => massnahme.IstSperre);
        var hinweise = massnahmen.Count(massnahme => massnahme.IstHinweis);
        var bereiteUebergaben = massnahmen.Count(massnahme => massnahme.IstBereit);
        var okStufen = massnahmen.Count(massnahme => !massnahme.IstSperre && !massnahme.IstHinweis && !massnahme.IstBereit);
        // Because the list is sorted, the first entry has the lowest priority number, that is the
        // most urgent stage. The fallbacks "RX" and the event status apply only to an empty list.
        var hauptMassnahme = massnahmen.FirstOrDefault();
        var hauptStufe = hauptMassnahme?.Kurzname ?? "RX";
        var hauptStatus = hauptMassnahme?.Status ?? ereignisStatus;
        // Precedence is Sperre, then Hinweis, then Bereit, then OK. For example, with RXS, RSH and
        // RXL at OK and RXP at Hinweis: sperren is 0 and hinweise is 1, giving "Hinweis", and the
        // main stage is RXP/Hinweis.
        var gesamtstatus = istSperre || sperren > 0
            ? "Sperre"
            : hinweise > 0
                ? "Hinweis"
                : istUebergabeBereit || bereiteUebergaben > 0
                    ? "Bereit"
                    : "OK";
        var naechsteAktion = hauptMassnahme?.NaechsteAktion ?? ereignisNaechsteAktion;
        // Each entry reads Kurzname:Status:checksum, the checksum as four zero-padded uppercase
        // hex digits, with entries joined by " | ".
        var massnahmenKurztext = string.Join(
            " | ",
            massnahmen.Select(massnahme => $"{massnahme.Kurzname}:{massnahme.Status}:{massnahme.MassnahmePruefsumme:X4}"));
        var kurzbericht = $"RX-Prüfbericht {gesamtstatus}: {sperren} Sperre(n), {hinweise} Hinweis(e), {bereiteUebergaben} Übergabe(n) bereit, {okStufen} OK; Hauptstufe {hauptStufe}/{hauptStatus}.";

        // Falls back to the event message only when the joined text is empty or whitespace, which
        // happens only for an empty measure list.
        return ErzeugePruefbericht(
            "SB-R-RX",
            gesamtstatus,
            hauptStufe,
            hauptStatus,
            sperren,
            hinweise,
            bereiteUebergaben,
            okStufen,
            naechsteAktion,
            kurzbericht,
            string.IsNullOrWhiteSpace(massnahmenKurztext) ? ereignisMeldung : massnahmenKurztext);
    }

    /// <summary>
    /// Attaches the report checksum computed over exactly the fields passed to the constructor.
    /// </summary>
    private static Fb2SchmalbandRxPruefbericht ErzeugePruefbericht(
        string berichtId,
        string gesamtstatus,
        string hauptStufe,
        string hauptStatus,
        int sperren,
        int hinweise,
        int bereiteUebergaben,
        int okStufen,
        string naechsteAktion,
        string kurzbericht,
        string massnahmenKurztext)
    {
        return new Fb2SchmalbandRxPruefbericht(
            berichtId,
            gesamtstatus,
            hauptStufe,
            hauptStatus,
            sperren,
            hinweise,
            bereiteUebergaben,
            okStufen,
            naechsteAktion,
            kurzbericht,
            massnahmenKurztext,
            BerechnePruefberichtPruefsumme(
                berichtId,
                gesamtstatus,
                hauptStufe,
                hauptStatus,
                sperren,
                hinweise,
                bereiteUebergaben,
                okStufen,
                naechsteAktion,
                kurzbericht,
                massnahmenKurztext));
    }

    /// <summary>
    /// All texts are UTF-8 with a length prefix and all counts are 4-byte big-endian, in
    /// constructor order, so reordering these writes changes every stored report checksum.
    /// </summary>
    private static ushort BerechnePruefberichtPruefsumme(
        string berichtId,
        string gesamtstatus,
        string hauptStufe,
        string hauptStatus,
        int sperren,
        int hinweise,
        int bereiteUebergaben,
        int okStufen,
        string naechsteAktion,
        string kurzbericht,
        string massnahmenKurztext)
    {
        var daten = new List<byte>();
        SchreibeText(daten, berichtId);
        SchreibeText(daten, gesamtstatus);
        SchreibeText(daten, hauptStufe);
        SchreibeText(daten, hauptStatus);
        SchreibeInt32(daten, sperren);
        SchreibeInt32(daten, hinweise);
        SchreibeInt32(daten, bereiteUebergaben);
        SchreibeInt32(daten, okStufen);
        SchreibeText(daten, naechsteAktion);
        SchreibeText(daten, kurzbericht);
        SchreibeText(daten, massnahmenKurztext);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Sorted by priority (1 Sperre, 2 Hinweis, 3 Bereit, 4 OK), with ties broken by the fixed
    /// stage order RXS, RSH, RXL, RXP. For example, with RSH and RXL both locked, RSH comes first.
    /// The order must be deterministic because MassnahmenSindGleich compares position by position.
    /// </summary>
    private static IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> ErzeugeMassnahmen(
        Fb2SchmalbandRxLaborAnnahme rxLaborAnnahme,
        Fb2SchmalbandRxSchattenAnnahme rxSchattenAnnahme,
        Fb2SchmalbandRxVerarbeitungsKandidat rxVerarbeitungsKandidat,
        Fb2SchmalbandRxKandidatenVergleich kandidatenVergleich,
        bool kandidatenVergleichHatAbweichung)
    {
        return new[]
        {
            ErzeugeRxsMassnahme(kandidatenVergleich, kandidatenVergleichHatAbweichung),
            ErzeugeRshMassnahme(rxSchattenAnnahme),
            ErzeugeRxlMassnahme(rxLaborAnnahme),
            ErzeugeRxpMassnahme(rxVerarbeitungsKandidat)
        }
        .OrderBy(massnahme => massnahme.Prioritaet)
        .ThenBy(massnahme => Reihenfolge(massnahme.Kurzname))
        .ToArray();
    }

    /// <summary>
    /// A deviation gives Sperre at priority 1. Otherwise, a comparison that is not fully congruent
    /// gives Hinweis at priority 2. Only a fully congruent comparison gives OK at priority 4.
    /// </summary>
    private static Fb2SchmalbandRxKettenMassnahme ErzeugeRxsMassnahme(
        Fb2SchmalbandRxKandidatenVergleich vergleich,
        bool hatAbweichung)
    {
        if (hatAbweichung)
        {
            return ErzeugeMassnahme(
                "RXS",
                "Sperre",
                $"Kandidatenvergleich abweichend: {vergleich.Sperrgrund}",
                "Audio-RX, RDF-Schatten und Loopback paarweise prüfen.",
                1,
                istSperre: true,
                istHinweis: false,
                istBereit: false);
        }

        if (!vergleich.IstVollstaendigDeckungsgleich)
        {
            return ErzeugeMassnahme(
                "RXS",
                "Hinweis",
                $"Kandidatenvergleich offen: {vergleich.Sperrgrund}",
                "Auf vergleichbare Audio-RX- und RDF-Diagnosedaten warten.",
                2,
                istSperre: false,
                istHinweis: true,
                istBereit: false);
        }

        return ErzeugeMassnahme(
            "RXS",
            "OK",
            "Kandidatenvergleich deckungsgleich.",
            "Keine Aktion nötig; Loopback bleibt Referenzpfad.",
            4,
            istSperre: false,
            istHinweis: false,
            istBereit: false);
    }

    /// <summary>
    /// Two outcomes only: Sperre at priority 1 when the shadow acceptance is invalid, otherwise OK
    /// at priority 4.
    /// </summary>
    private static Fb2SchmalbandRxKettenMassnahme ErzeugeRshMassnahme(
        Fb2SchmalbandRxSchattenAnnahme annahme)
    {
        if (!annahme.IstGueltig)
        {
            return ErzeugeMassnahme(
                "RSH",
                "Sperre",
                $"Schattenannahme gesperrt: {annahme.Meldung}",
                "Audio-RX-Kandidat mit Loopback-Referenz vergleichen.",
                1,
                istSperre: true,
                istHinweis: false,
                istBereit: false);
        }

        return ErzeugeMassnahme(
            "RSH",
            "OK",
            "Schattenannahme deckungsgleich.",
            "Keine Aktion nötig; Audio-RX bleibt Schattenpfad.",
            4,
            istSperre: false,
            istHinweis: false,
            istBereit: false);
    }

    /// <summary>
    /// Sperre at priority 1 when invalid; otherwise OK at priority 4, with the message text showing
    /// whether a FB2 frame was found.
    /// </summary>
    private static Fb2SchmalbandRxKettenMassnahme ErzeugeRxlMassnahme(
        Fb2SchmalbandRxLaborAnnahme annahme)
    {
        if (!annahme.IstGueltig)
        {
            return ErzeugeMassnahme(
                "RXL",
                "Sperre",
                $"Laborannahme gesperrt: {annahme.Meldung}",
                "FB2-Rahmenkandidat oder Laborpayload prüfen.",
                1,
                istSperre: true,
                istHinweis: false,
                istBereit: false);
        }

        return ErzeugeMassnahme(
            "RXL",
            "OK",
            annahme.IstFb2Rahmen
                ? "Laborannahme enthält einen gültigen FB2-Rahmen."
                : "Laborannahme enthält ein gültiges Laborpayload ohne FB2-Rahmen.",
            "Keine Aktion nötig; Verarbeitungskandidat entscheidet die Übergabe.",
            4,
            istSperre: false,
            istHinweis: false,
            istBereit: false);
    }

    /// <summary>
    /// Invalid gives Sperre at priority 1, and not ready gives Hinweis at priority 2. Ready gives
    /// Bereit at priority 3 even when Rahmen is null, unlike the event chain, which also needs a
    /// frame; with a null frame only the message text changes.
    /// </summary>
    private static Fb2SchmalbandRxKettenMassnahme ErzeugeRxpMassnahme(
        Fb2SchmalbandRxVerarbeitungsKandidat kandidat)
    {
        if (!kandidat.IstGueltig)
        {
            return ErzeugeMassnahme(
                "RXP",
                "Sperre",
                $"Verarbeitungskandidat gesperrt: {kandidat.Meldung}",
                "Übergabekandidat nicht in die FB2-RX-Verarbeitung übernehmen.",
                1,
                istSperre: true,
                istHinweis: false,
                istBereit: false);
        }

        if (!kandidat.IstBereit)
        {
            return ErzeugeMassnahme(
                "RXP",
                "Hinweis",
                "Kein FB2-Rahmen für die Verarbeitung bereit.",
                "Auf echten FB2-Rahmen oder späteren SB-R-Audio-RX warten.",
                2,
                istSperre: false,
                istHinweis: true,
                istBereit: false);
        }

        return ErzeugeMassnahme(
            "RXP",
            "Bereit",
            kandidat.Rahmen is null
                ? "Verarbeitungskandidat ist bereit."
                : $"FB2-Rahmen #{kandidat.Rahmen.Kopf.Sequenznummer} ist kontrolliert übergabebereit.",
            "Kontrollierte Übergabe an die bestehende FB2-RX-Verarbeitung möglich.",
            3,
            istSperre: false,
            istHinweis: false,
            istBereit: true);
    }

    /// <summary>
    /// Every measure gets its checksum here, so all fields, including the priority, are covered by
    /// it.
    /// </summary>
    private static Fb2SchmalbandRxKettenMassnahme ErzeugeMassnahme(
        string kurzname,
        string status,
        string meldung,
        string naechsteAktion,
        int prioritaet,
        bool istSperre,
        bool istHinweis,
        bool istBereit)
    {
        return new Fb2SchmalbandRxKettenMassnahme(
            kurzname,
            status,
            meldung,
            naechsteAktion,
            prioritaet,
            istSperre,
            istHinweis,
            istBereit,
            BerechneMassnahmePruefsumme(
                kurzname,
                status,
                meldung,
                naechsteAktion,
                prioritaet,
                istSperre,
                istHinweis,
                istBereit));
    }

    /// <summary>
    /// Writes kurzname, status, message and next action as length-prefixed texts, then the priority
    /// as 4 bytes, then the three flags as single 0/1 bytes.
    /// </summary>
    private static ushort BerechneMassnahmePruefsumme(
        string kurzname,
        string status,
        string meldung,
        string naechsteAktion,
        int prioritaet,
        bool istSperre,
        bool istHinweis,
        bool istBereit)
    {
        var daten = new List<byte>();
        SchreibeText(daten, kurzname);
        SchreibeText(daten, status);
        SchreibeText(daten, meldung);
        SchreibeText(daten, naechsteAktion);
        SchreibeInt32(daten, prioritaet);
        daten.Add((byte)(istSperre ? 1 : 0));
        daten.Add((byte)(istHinweis ? 1 : 0));
        daten.Add((byte)(istBereit ? 1 : 0));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Sensitive to order and length: the same measures in a different order count as unequal.
    /// </summary>
    private static bool MassnahmenSindGleich(
        IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> links,
        IReadOnlyList<Fb2SchmalbandRxKettenMassnahme> rechts)
    {
        if (links.Count != rechts.Count)
        {
            return false;
        }

        for (var i = 0; i < links.Count; i++)
        {
            if (links[i] != rechts[i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Ranks stages only as a tiebreaker after priority; unknown short names get 99 and sort last.
    /// </summary>
    private static int Reihenfolge(string kurzname)
    {
        return kurzname switch
        {
            "RXS" => 10,
            "RSH" => 20,
            "RXL" => 30,
            "RXP" => 40,
            _ => 99
        };
    }

    /// <summary>
    /// A pair counts only when it is comparable, so pairs that cannot be compared never cause a
    /// deviation. For example, comparable but unequal audio and loopback returns true, while three
    /// non-comparable pairs return false.
    /// </summary>
    private static bool HatKandidatenVergleichAbweichungen(Fb2SchmalbandRxKandidatenVergleich vergleich)
    {
        return
            (vergleich.AudioRxMitLoopbackVergleichbar && !vergleich.AudioRxMitLoopbackGleich) ||
            (vergleich.RdfMitLoopbackVergleichbar && !vergleich.RdfMitLoopbackGleich) ||
            (vergleich.AudioRxMitRdfVergleichbar && !vergleich.AudioRxMitRdfGleich);
    }

    /// <summary>
    /// A null value is written like an empty string, as four zero bytes. The prefix counts UTF-8
    /// bytes, not characters ("Ü" takes two), and keeps neighbours apart, so "ab"+"c" and "a"+"bc"
    /// hash differently.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Big-endian, high byte first: 0x1234 is written as 0x12 then 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Big-endian in four bytes; negative values keep their two's-complement pattern, so -1 is
    /// written as FF FF FF FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
