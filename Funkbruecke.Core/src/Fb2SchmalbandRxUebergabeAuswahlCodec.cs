/*
 * Decides which receive path hands its payload over: the audio RX plan, an RDF shadow candidate
 * rebuilt from an FEC/payload diagnosis, or the loopback lab path. ErzeugeAuswahl works in a fixed
 * order because each step feeds the next. It first checks whether each plan is ready, then picks
 * the active path and builds one candidate per path. It then compares the payloads pair by pair,
 * writes a reason text, and seals the result with CRC-16 checksums. PruefeAuswahl checks a given
 * selection by rebuilding it from the same inputs and comparing every field and checksum. All hint
 * and reason texts are hashed, so changing any message string changes the checksums.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Stateless static class, so both public entry points can be called concurrently with separate
/// inputs.
/// </summary>
public static class Fb2SchmalbandRxUebergabeAuswahlCodec
{
    /// <summary>
    /// Path short names are stored in the candidates and in AktiverPfad, and are hashed into the
    /// candidate and selection checksums. KeinPfad marks that no candidate was ready.
    /// </summary>
    private const string AudioRxPfad = "ARX";
    private const string AudioRxSchattenPfad = "RDF";
    private const string LoopbackPfad = "LBK";
    private const string KeinPfad = "NONE";

    /// <summary>
    /// Overload without a shadow diagnosis. Passing null leaves the shadow candidate not ready with
    /// its "waiting" hint, and makes every RDF pairing in the comparison "not comparable".
    /// </summary>
    public static Fb2SchmalbandRxUebergabeAuswahl ErzeugeAuswahl(
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan loopbackPlan,
        bool audioRxUmschaltungFreigeben = false)
    {
        return ErzeugeAuswahl(audioRxPlan, loopbackPlan, null, audioRxUmschaltungFreigeben);
    }

    public static Fb2SchmalbandRxUebergabeAuswahl ErzeugeAuswahl(
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan loopbackPlan,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan? audioRxSchattenDiagnose,
        bool audioRxUmschaltungFreigeben = false)
    {
        // Only the two plans are mandatory. The shadow diagnosis may be null, and each later
        // helper handles that case.
        ArgumentNullException.ThrowIfNull(audioRxPlan);
        ArgumentNullException.ThrowIfNull(loopbackPlan);
        // A plan counts as ready only if it is valid, its payload sequence is valid, and the
        // payload length equals the declared byte count. For example, a plan that declares 12
        // bytes but holds 11 is not ready.
        var audioRxTechnischBereit = audioRxPlan.IstGueltig &&
            audioRxPlan.NutzdatenfolgeGueltig &&
            audioRxPlan.Nutzdaten.Length == audioRxPlan.NutzdatenBytes;
        var loopbackTechnischBereit = loopbackPlan.IstGueltig &&
            loopbackPlan.NutzdatenfolgeGueltig &&
            loopbackPlan.Nutzdaten.Length == loopbackPlan.NutzdatenBytes;
        // Audio RX is released only when the caller's flag and technical readiness are both true.
        // Setting the flag while audio RX is not ready falls back to loopback.
        var audioRxFreigegeben = audioRxUmschaltungFreigeben && audioRxTechnischBereit;
        // Priority is ARX if released, else LBK if loopback is ready, else NONE. With the flag
        // false and both plans ready, the result is LBK.
        var aktiverPfad = audioRxFreigegeben
            ? AudioRxPfad
            : loopbackTechnischBereit ? LoopbackPfad : KeinPfad;
        // The last argument turns the chosen path into the candidate's "selected" flag, so at most
        // one of the audio RX and loopback candidates is selected.
        var audioRxKandidat = ErzeugeAudioRxKandidat(
            audioRxPlan,
            audioRxTechnischBereit,
            audioRxFreigegeben,
            aktiverPfad == AudioRxPfad);
        var audioRxSchattenKandidat = ErzeugeAudioRxSchattenKandidat(audioRxPlan, audioRxSchattenDiagnose);
        // Readiness is passed twice, as both "ready" and "released": a ready loopback plan is
        // always released, with no flag needed.
        var loopbackKandidat = ErzeugeLoopbackKandidat(
            loopbackPlan,
            loopbackTechnischBereit,
            loopbackTechnischBereit,
            aktiverPfad == LoopbackPfad);
        // Payloads that are not ready are passed as empty arrays. The RDF bytes are passed whether
        // or not the shadow candidate is ready, so a present but mismatching diagnosis is still
        // compared.
        var kandidatenVergleich = ErzeugeKandidatenVergleich(
            audioRxKandidat,
            audioRxTechnischBereit ? audioRxPlan.Nutzdaten.ToArray() : [],
            audioRxSchattenKandidat,
            HoleRdfNutzdaten(audioRxSchattenDiagnose),
            loopbackKandidat,
            loopbackTechnischBereit ? loopbackPlan.Nutzdaten.ToArray() : []);
        // Valid requires an active path, a selected audio RX or loopback candidate, and a shadow
        // candidate that is neither released nor selected.
        var istGueltig = aktiverPfad != KeinPfad &&
            (audioRxKandidat.IstAusgewaehlt || loopbackKandidat.IstAusgewaehlt) &&
            !audioRxSchattenKandidat.IstFreigegeben &&
            !audioRxSchattenKandidat.IstAusgewaehlt;
        var auswahlGrund = ErzeugeAuswahlGrund(
            audioRxKandidat,
            audioRxSchattenKandidat,
            loopbackKandidat,
            kandidatenVergleich,
            aktiverPfad,
            audioRxUmschaltungFreigeben,
            istGueltig);
        // The selection checksum includes the input plans' own checksums, so a selection paired
        // with different plans gets a different checksum.
        var auswahlPruefsumme = BerechneAuswahlPruefsumme(
            audioRxPlan,
            loopbackPlan,
            audioRxSchattenDiagnose,
            audioRxKandidat,
            audioRxSchattenKandidat,
            loopbackKandidat,
            kandidatenVergleich,
            aktiverPfad,
            auswahlGrund,
            audioRxUmschaltungFreigeben,
            istGueltig);

        return new Fb2SchmalbandRxUebergabeAuswahl(
            audioRxPlan,
            loopbackPlan,
            audioRxSchattenDiagnose,
            audioRxKandidat,
            audioRxSchattenKandidat,
            loopbackKandidat,
            kandidatenVergleich,
            aktiverPfad,
            auswahlGrund,
            audioRxUmschaltungFreigeben,
            istGueltig,
            auswahlPruefsumme);
    }

    /// <summary>
    /// Returns false for a missing selection or any missing mandatory part. The shadow diagnosis is
    /// not checked here because null is a legitimate input.
    /// </summary>
    public static bool PruefeAuswahl(Fb2SchmalbandRxUebergabeAuswahl auswahl)
    {
        if (auswahl is null ||
            auswahl.AudioRxPlan is null ||
            auswahl.LoopbackPlan is null ||
            auswahl.AudioRxKandidat is null ||
            auswahl.AudioRxSchattenKandidat is null ||
            auswahl.LoopbackKandidat is null ||
            auswahl.KandidatenVergleich is null)
        {
            return false;
        }

        // Only argument, format and overflow exceptions turn into false. ArgumentNullException is
        // an ArgumentException, so it is caught too, and any other exception propagates to the
        // caller.
        try
        {
            // Rebuilds the selection from the stored inputs and flag. Any field that differs from
            // what these inputs produce, including a checksum, makes the check fail.
            var erwartet = ErzeugeAuswahl(
                auswahl.AudioRxPlan,
                auswahl.LoopbackPlan,
                auswahl.AudioRxSchattenDiagnose,
                auswahl.UmschaltungFreigegeben);
            return auswahl.AktiverPfad == erwartet.AktiverPfad &&
                auswahl.AuswahlGrund == erwartet.AuswahlGrund &&
                auswahl.UmschaltungFreigegeben == erwartet.UmschaltungFreigegeben &&
                auswahl.IstGueltig == erwartet.IstGueltig &&
                auswahl.AuswahlPruefsumme == erwartet.AuswahlPruefsumme &&
                KandidatIstGleich(auswahl.AudioRxKandidat, erwartet.AudioRxKandidat) &&
                KandidatIstGleich(auswahl.AudioRxSchattenKandidat, erwartet.AudioRxSchattenKandidat) &&
                KandidatIstGleich(auswahl.LoopbackKandidat, erwartet.LoopbackKandidat) &&
                VergleichIstGleich(auswahl.KandidatenVergleich, erwartet.KandidatenVergleich);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            return false;
        }
    }

    /// <summary>
    /// Builds the audio RX candidate. When it is not ready, its byte count is 0 and its payload CRC
    /// is taken over an empty array, but its sequence number is still read from the plan.
    /// </summary>
    private static Fb2SchmalbandRxUebergabeKandidat ErzeugeAudioRxKandidat(
        Fb2SchmalbandAudioRxNutzdatenPlan plan,
        bool istTechnischBereit,
        bool istFreigegeben,
        bool istAusgewaehlt)
    {
        var pruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(istTechnischBereit ? plan.Nutzdaten : []);
        var hinweis = istTechnischBereit
            ? istFreigegeben
                ? "Audio-RX-Nutzdatenrücklauf ist für die kontrollierte Übergabe freigegeben."
                : "Audio-RX-Nutzdatenrücklauf ist prüfbar, aber noch nicht für die RX-Übergabe freigegeben."
            : "Audio-RX-Nutzdatenrücklauf ist nicht bereit.";

        return ErzeugeKandidat(
            AudioRxPfad,
            "Audio-RX-Nutzdatenrücklauf",
            HoleSequenznummer(plan),
            istTechnischBereit ? plan.NutzdatenBytes : 0,
            pruefsumme,
            istTechnischBereit,
            istFreigegeben,
            istAusgewaehlt,
            hinweis);
    }

    /// <summary>
    /// The shadow candidate is ready only if the diagnosis passes its own codec check, every block
    /// holds valid FEC data and valid payload, there are no byte deviations, and the concatenated
    /// payload length matches the declared count.
    /// </summary>
    private static Fb2SchmalbandRxUebergabeKandidat ErzeugeAudioRxSchattenKandidat(
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxPlan,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan? diagnose)
    {
        var nutzdaten = HoleRdfNutzdaten(diagnose);
        // Short-circuiting ensures PruefePlan is only called on a non-null diagnosis. The
        // null-forgiving accesses below rely on this guard.
        var diagnoseIstGueltig = diagnose is not null &&
            Fb2SchmalbandAudioRxFecNutzdatenDiagnoseCodec.PruefePlan(diagnose);
        // BlockAnzahl > 0 keeps an empty diagnosis from counting as ready. Without it, zero valid
        // blocks would equal zero blocks.
        var istTechnischBereit = diagnoseIstGueltig &&
            diagnose!.IstGueltig &&
            diagnose.IstAuswertbar &&
            diagnose.BlockAnzahl > 0 &&
            diagnose.GueltigeFecBloecke == diagnose.BlockAnzahl &&
            diagnose.GueltigeNutzdatenBloecke == diagnose.BlockAnzahl &&
            diagnose.FecEingangByteAbweichungen == 0 &&
            diagnose.NutzdatenByteAbweichungen == 0 &&
            nutzdaten.Length == diagnose.NutzdatenBytes;
        var pruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(istTechnischBereit ? nutzdaten : []);
        // The sequence number comes from the diagnosis's source chain when the diagnosis checks
        // out, and otherwise from the audio RX plan, so the shadow candidate always carries a
        // number.
        var sequenznummer = diagnoseIstGueltig ? HoleSequenznummer(diagnose!) : HoleSequenznummer(audioRxPlan);
        var hinweis = istTechnischBereit
            ? "RDF-Schattenkandidat hat FEC- und Nutzdaten diagnostisch rekonstruiert, bleibt aber für die RX-Übergabe gesperrt."
            : diagnose is null
                ? "RDF-Schattenkandidat wartet auf FEC-/Nutzdatendiagnose."
                : "RDF-Schattenkandidat ist diagnostisch vorhanden, aber noch nicht vollständig deckungsgleich.";

        // Released and selected are hard-wired to false, so the shadow candidate can be compared
        // and reported but never become the active path.
        return ErzeugeKandidat(
            AudioRxSchattenPfad,
            "Audio-RX-RDF-Schattenkandidat",
            sequenznummer,
            istTechnischBereit ? nutzdaten.Length : 0,
            pruefsumme,
            istTechnischBereit,
            false,
            false,
            hinweis);
    }

    private static Fb2SchmalbandRxUebergabeKandidat ErzeugeLoopbackKandidat(
        Fb2SchmalbandLoopbackNutzdatenPlan plan,
        bool istTechnischBereit,
        bool istFreigegeben,
        bool istAusgewaehlt)
    {
        // As with audio RX, a loopback plan that is not ready contributes the CRC of an empty
        // array and 0 bytes. Its sequence number is still read directly from the plan.
        var pruefsumme = FunkbrueckePaketCodec.Crc16Ccitt(istTechnischBereit ? plan.Nutzdaten : []);
        var hinweis = istTechnischBereit
            ? "Loopback-Laborpfad ist als sichere Referenz für die RX-Übergabe bereit."
            : "Loopback-Laborpfad ist nicht bereit.";

        return ErzeugeKandidat(
            LoopbackPfad,
            "Loopback-Nutzdatenrücklauf",
            plan.Sequenznummer,
            istTechnischBereit ? plan.NutzdatenBytes : 0,
            pruefsumme,
            istTechnischBereit,
            istFreigegeben,
            istAusgewaehlt,
            hinweis);
    }

    /// <summary>
    /// Computes the candidate checksum over exactly the fields stored in the candidate, so
    /// KandidatIstGleich can compare it alongside the fields themselves.
    /// </summary>
    private static Fb2SchmalbandRxUebergabeKandidat ErzeugeKandidat(
        string pfadKurzname,
        string anzeigeName,
        ushort sequenznummer,
        int nutzdatenBytes,
        ushort nutzdatenPruefsumme,
        bool istTechnischBereit,
        bool istFreigegeben,
        bool istAusgewaehlt,
        string hinweis)
    {
        var kandidatPruefsumme = BerechneKandidatPruefsumme(
            pfadKurzname,
            anzeigeName,
            sequenznummer,
            nutzdatenBytes,
            nutzdatenPruefsumme,
            istTechnischBereit,
            istFreigegeben,
            istAusgewaehlt,
            hinweis);

        return new Fb2SchmalbandRxUebergabeKandidat(
            pfadKurzname,
            anzeigeName,
            sequenznummer,
            nutzdatenBytes,
            nutzdatenPruefsumme,
            istTechnischBereit,
            istFreigegeben,
            istAusgewaehlt,
            hinweis,
            kandidatPruefsumme);
    }

    /// <summary>
    /// The first matching rule wins, so the order of the checks decides the text. For example, with
    /// valid=true, path LBK, flag false and a full match, the third rule returns the
    /// "deckungsgleich" message before any later rule is tried.
    /// </summary>
    private static string ErzeugeAuswahlGrund(
        Fb2SchmalbandRxUebergabeKandidat audioRxKandidat,
        Fb2SchmalbandRxUebergabeKandidat audioRxSchattenKandidat,
        Fb2SchmalbandRxUebergabeKandidat loopbackKandidat,
        Fb2SchmalbandRxKandidatenVergleich kandidatenVergleich,
        string aktiverPfad,
        bool audioRxUmschaltungFreigeben,
        bool istGueltig)
    {
        if (!istGueltig)
        {
            return "RX-Pfadauswahl gesperrt: kein Übergabekandidat ist bereit.";
        }

        if (aktiverPfad == AudioRxPfad)
        {
            return "Audio-RX-Nutzdatenrücklauf ist freigegeben und als RX-Übergabepfad ausgewählt.";
        }

        if (kandidatenVergleich.IstVollstaendigDeckungsgleich && !audioRxUmschaltungFreigeben)
        {
            return "Loopback-Laborpfad bleibt aktiv; Audio-RX, RDF-Schatten und Loopback sind deckungsgleich, aber noch nicht für die produktive Übergabe freigegeben.";
        }

        // Both mismatch rules append the comparison's Sperrgrund. That text lists every pair that
        // is not comparable or not equal, not only the pair tested here.
        if (kandidatenVergleich.AudioRxMitLoopbackVergleichbar && !kandidatenVergleich.AudioRxMitLoopbackGleich)
        {
            return "Loopback-Laborpfad bleibt aktiv; " + kandidatenVergleich.Sperrgrund;
        }

        if (kandidatenVergleich.RdfMitLoopbackVergleichbar && !kandidatenVergleich.RdfMitLoopbackGleich)
        {
            return "Loopback-Laborpfad bleibt aktiv; " + kandidatenVergleich.Sperrgrund;
        }

        // Reached only when no payload mismatch was reported above. It distinguishes "both audio
        // RX and shadow are checkable" from the audio-RX-only case below.
        if (audioRxKandidat.IstTechnischBereit && audioRxSchattenKandidat.IstTechnischBereit && !audioRxUmschaltungFreigeben)
        {
            return "Loopback-Laborpfad bleibt aktiv; Audio-RX-Kandidat und RDF-Schattenkandidat sind prüfbar, aber noch nicht für die produktive Übergabe freigegeben.";
        }

        if (audioRxKandidat.IstTechnischBereit && !audioRxUmschaltungFreigeben)
        {
            return "Loopback-Laborpfad bleibt aktiv; Audio-RX-Kandidat ist prüfbar, aber noch nicht für die produktive Übergabe freigegeben.";
        }

        // Covers the case where audio RX is not ready and loopback stays active as the ready
        // reference.
        if (!audioRxKandidat.IstTechnischBereit && loopbackKandidat.IstTechnischBereit)
        {
            return "Loopback-Laborpfad bleibt aktiv; Audio-RX-Kandidat ist noch nicht bereit.";
        }

        return "Loopback-Laborpfad bleibt als kontrollierte RX-Referenz ausgewählt.";
    }

    /// <summary>
    /// Reads the header of the first block: the recovered block if one exists, otherwise the source
    /// block four QuellBlock levels down. Returns 0 when the plan has no blocks.
    /// </summary>
    private static ushort HoleSequenznummer(Fb2SchmalbandAudioRxNutzdatenPlan plan)
    {
        var erster = plan.Bloecke.FirstOrDefault();
        if (erster?.RueckgewonnenerBlock is not null)
        {
            return erster.RueckgewonnenerBlock.Kopf.Sequenznummer;
        }

        var quellblock = erster?.QuellBlock.QuellBlock.QuellBlock.QuellBlock;
        return quellblock?.Kopf.Sequenznummer ?? 0;
    }

    /// <summary>
    /// Walks the diagnosis's source chain back to the shadow chain's source payload plan, then
    /// reuses the plan overload, so both sequence numbers are derived the same way.
    /// </summary>
    private static ushort HoleSequenznummer(Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan diagnose)
    {
        var schattenKette = diagnose.QuellPlan.QuellPlan.QuellPlan.QuellPlan.QuellAuswertung.SchattenKette;
        return HoleSequenznummer(schattenKette.QuellNutzdatenPlan);
    }

    /// <summary>
    /// Concatenates the block payloads in block order. The result is empty when there is no
    /// diagnosis.
    /// </summary>
    private static byte[] HoleRdfNutzdaten(Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan? diagnose)
    {
        return diagnose?.Bloecke.SelectMany(block => block.Nutzdaten).ToArray() ?? [];
    }

    /// <summary>
    /// A pair is comparable only when both sides have data: audio RX and loopback must be ready,
    /// while RDF only needs a non-empty payload. Pairs that are not comparable report 0 deviations
    /// and count as not equal, so a full match needs all three pairs comparable and equal.
    /// </summary>
    private static Fb2SchmalbandRxKandidatenVergleich ErzeugeKandidatenVergleich(
        Fb2SchmalbandRxUebergabeKandidat audioRxKandidat,
        byte[] audioRxNutzdaten,
        Fb2SchmalbandRxUebergabeKandidat rdfKandidat,
        byte[] rdfNutzdaten,
        Fb2SchmalbandRxUebergabeKandidat loopbackKandidat,
        byte[] loopbackNutzdaten)
    {
        var audioRxMitLoopbackVergleichbar = audioRxKandidat.IstTechnischBereit &&
            loopbackKandidat.IstTechnischBereit;
        var rdfMitLoopbackVergleichbar = rdfNutzdaten.Length > 0 &&
            loopbackKandidat.IstTechnischBereit;
        var audioRxMitRdfVergleichbar = audioRxKandidat.IstTechnischBereit &&
            rdfNutzdaten.Length > 0;
        var audioRxMitLoopbackByteAbweichungen = audioRxMitLoopbackVergleichbar
            ? ZaehleByteAbweichungen(audioRxNutzdaten, loopbackNutzdaten)
            : 0;
        var rdfMitLoopbackByteAbweichungen = rdfMitLoopbackVergleichbar
            ? ZaehleByteAbweichungen(rdfNutzdaten, loopbackNutzdaten)
            : 0;
        var audioRxMitRdfByteAbweichungen = audioRxMitRdfVergleichbar
            ? ZaehleByteAbweichungen(audioRxNutzdaten, rdfNutzdaten)
            : 0;
        var audioRxMitLoopbackGleich = audioRxMitLoopbackVergleichbar &&
            audioRxMitLoopbackByteAbweichungen == 0;
        var rdfMitLoopbackGleich = rdfMitLoopbackVergleichbar &&
            rdfMitLoopbackByteAbweichungen == 0;
        var audioRxMitRdfGleich = audioRxMitRdfVergleichbar &&
            audioRxMitRdfByteAbweichungen == 0;
        var istVollstaendigDeckungsgleich = audioRxMitLoopbackGleich &&
            rdfMitLoopbackGleich &&
            audioRxMitRdfGleich;
        var sperrgrund = ErzeugeVergleichSperrgrund(
            audioRxMitLoopbackVergleichbar,
            audioRxMitLoopbackGleich,
            audioRxMitLoopbackByteAbweichungen,
            rdfMitLoopbackVergleichbar,
            rdfMitLoopbackGleich,
            rdfMitLoopbackByteAbweichungen,
            audioRxMitRdfVergleichbar,
            audioRxMitRdfGleich,
            audioRxMitRdfByteAbweichungen,
            istVollstaendigDeckungsgleich);
        return new Fb2SchmalbandRxKandidatenVergleich(
            audioRxMitLoopbackVergleichbar,
            audioRxMitLoopbackGleich,
            audioRxMitLoopbackByteAbweichungen,
            rdfMitLoopbackVergleichbar,
            rdfMitLoopbackGleich,
            rdfMitLoopbackByteAbweichungen,
            audioRxMitRdfVergleichbar,
            audioRxMitRdfGleich,
            audioRxMitRdfByteAbweichungen,
            istVollstaendigDeckungsgleich,
            sperrgrund,
            BerechneVergleichPruefsumme(
                audioRxMitLoopbackVergleichbar,
                audioRxMitLoopbackGleich,
                audioRxMitLoopbackByteAbweichungen,
                rdfMitLoopbackVergleichbar,
                rdfMitLoopbackGleich,
                rdfMitLoopbackByteAbweichungen,
                audioRxMitRdfVergleichbar,
                audioRxMitRdfGleich,
                audioRxMitRdfByteAbweichungen,
                istVollstaendigDeckungsgleich,
                sperrgrund));
    }

    /// <summary>
    /// Counts the differing bytes in the common prefix and adds the length difference. For example,
    /// [1,2,3] against [1,9] gives 1 for the length plus 1 for 2≠9, so 2. Two empty arrays give 0.
    /// </summary>
    private static int ZaehleByteAbweichungen(byte[] links, byte[] rechts)
    {
        var minLaenge = Math.Min(links.Length, rechts.Length);
        var abweichungen = Math.Abs(links.Length - rechts.Length);
        for (var index = 0; index < minLaenge; index++)
        {
            if (links[index] != rechts[index])
            {
                abweichungen++;
            }
        }

        return abweichungen;
    }

    /// <summary>
    /// When the match is not full, at least one pair is not comparable or not equal, so the list
    /// always holds an entry. The counts use the N0 format of the current culture, so group
    /// separators in the text (and therefore the checksums) can vary by culture.
    /// </summary>
    private static string ErzeugeVergleichSperrgrund(
        bool audioRxMitLoopbackVergleichbar,
        bool audioRxMitLoopbackGleich,
        int audioRxMitLoopbackByteAbweichungen,
        bool rdfMitLoopbackVergleichbar,
        bool rdfMitLoopbackGleich,
        int rdfMitLoopbackByteAbweichungen,
        bool audioRxMitRdfVergleichbar,
        bool audioRxMitRdfGleich,
        int audioRxMitRdfByteAbweichungen,
        bool istVollstaendigDeckungsgleich)
    {
        if (istVollstaendigDeckungsgleich)
        {
            return "Alle drei RX-Kandidaten sind deckungsgleich; produktive RX-Freigabe bleibt gesperrt.";
        }

        var gruende = new List<string>();
        if (!audioRxMitLoopbackVergleichbar)
        {
            gruende.Add("Audio-RX/Loopback nicht vergleichbar");
        }
        else if (!audioRxMitLoopbackGleich)
        {
            gruende.Add($"Audio-RX/Loopback {audioRxMitLoopbackByteAbweichungen:N0} Byteabweichung(en)");
        }

        if (!rdfMitLoopbackVergleichbar)
        {
            gruende.Add("RDF/Loopback nicht vergleichbar");
        }
        else if (!rdfMitLoopbackGleich)
        {
            gruende.Add($"RDF/Loopback {rdfMitLoopbackByteAbweichungen:N0} Byteabweichung(en)");
        }

        if (!audioRxMitRdfVergleichbar)
        {
            gruende.Add("Audio-RX/RDF nicht vergleichbar");
        }
        else if (!audioRxMitRdfGleich)
        {
            gruende.Add($"Audio-RX/RDF {audioRxMitRdfByteAbweichungen:N0} Byteabweichung(en)");
        }

        return "Vergleich gesperrt: " + string.Join("; ", gruende) + ".";
    }

    /// <summary>
    /// Compares every candidate field, including the stored checksum, so a candidate whose fields
    /// and checksum were edited together still fails on the other fields.
    /// </summary>
    private static bool KandidatIstGleich(Fb2SchmalbandRxUebergabeKandidat links, Fb2SchmalbandRxUebergabeKandidat rechts)
    {
        return links.PfadKurzname == rechts.PfadKurzname &&
            links.AnzeigeName == rechts.AnzeigeName &&
            links.Sequenznummer == rechts.Sequenznummer &&
            links.NutzdatenBytes == rechts.NutzdatenBytes &&
            links.NutzdatenPruefsumme == rechts.NutzdatenPruefsumme &&
            links.IstTechnischBereit == rechts.IstTechnischBereit &&
            links.IstFreigegeben == rechts.IstFreigegeben &&
            links.IstAusgewaehlt == rechts.IstAusgewaehlt &&
            links.Hinweis == rechts.Hinweis &&
            links.KandidatPruefsumme == rechts.KandidatPruefsumme;
    }

    /// <summary>
    /// Compares every field of the comparison, including the reason text and its checksum.
    /// </summary>
    private static bool VergleichIstGleich(Fb2SchmalbandRxKandidatenVergleich links, Fb2SchmalbandRxKandidatenVergleich rechts)
    {
        return links.AudioRxMitLoopbackVergleichbar == rechts.AudioRxMitLoopbackVergleichbar &&
            links.AudioRxMitLoopbackGleich == rechts.AudioRxMitLoopbackGleich &&
            links.AudioRxMitLoopbackByteAbweichungen == rechts.AudioRxMitLoopbackByteAbweichungen &&
            links.RdfMitLoopbackVergleichbar == rechts.RdfMitLoopbackVergleichbar &&
            links.RdfMitLoopbackGleich == rechts.RdfMitLoopbackGleich &&
            links.RdfMitLoopbackByteAbweichungen == rechts.RdfMitLoopbackByteAbweichungen &&
            links.AudioRxMitRdfVergleichbar == rechts.AudioRxMitRdfVergleichbar &&
            links.AudioRxMitRdfGleich == rechts.AudioRxMitRdfGleich &&
            links.AudioRxMitRdfByteAbweichungen == rechts.AudioRxMitRdfByteAbweichungen &&
            links.IstVollstaendigDeckungsgleich == rechts.IstVollstaendigDeckungsgleich &&
            links.Sperrgrund == rechts.Sperrgrund &&
            links.VergleichPruefsumme == rechts.VergleichPruefsumme;
    }

    /// <summary>
    /// Serialization order: length-prefixed UTF-8 texts, then big-endian integers, then one byte
    /// per flag. Reordering or adding fields changes every checksum, and selections built with the
    /// previous layout would then fail PruefeAuswahl.
    /// </summary>
    private static ushort BerechneKandidatPruefsumme(
        string pfadKurzname,
        string anzeigeName,
        ushort sequenznummer,
        int nutzdatenBytes,
        ushort nutzdatenPruefsumme,
        bool istTechnischBereit,
        bool istFreigegeben,
        bool istAusgewaehlt,
        string hinweis)
    {
        var daten = new List<byte>();
        SchreibeText(daten, pfadKurzname);
        SchreibeText(daten, anzeigeName);
        SchreibeUInt16(daten, sequenznummer);
        SchreibeInt32(daten, nutzdatenBytes);
        SchreibeUInt16(daten, nutzdatenPruefsumme);
        daten.Add((byte)(istTechnischBereit ? 1 : 0));
        daten.Add((byte)(istFreigegeben ? 1 : 0));
        daten.Add((byte)(istAusgewaehlt ? 1 : 0));
        SchreibeText(daten, hinweis);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Each pair is written as two flag bytes followed by its 4-byte deviation count, in the order
    /// audio RX/loopback, RDF/loopback, audio RX/RDF.
    /// </summary>
    private static ushort BerechneVergleichPruefsumme(
        bool audioRxMitLoopbackVergleichbar,
        bool audioRxMitLoopbackGleich,
        int audioRxMitLoopbackByteAbweichungen,
        bool rdfMitLoopbackVergleichbar,
        bool rdfMitLoopbackGleich,
        int rdfMitLoopbackByteAbweichungen,
        bool audioRxMitRdfVergleichbar,
        bool audioRxMitRdfGleich,
        int audioRxMitRdfByteAbweichungen,
        bool istVollstaendigDeckungsgleich,
        string sperrgrund)
    {
        var daten = new List<byte>
        {
            (byte)(audioRxMitLoopbackVergleichbar ? 1 : 0),
            (byte)(audioRxMitLoopbackGleich ? 1 : 0),
        };
        SchreibeInt32(daten, audioRxMitLoopbackByteAbweichungen);
        daten.Add((byte)(rdfMitLoopbackVergleichbar ? 1 : 0));
        daten.Add((byte)(rdfMitLoopbackGleich ? 1 : 0));
        SchreibeInt32(daten, rdfMitLoopbackByteAbweichungen);
        daten.Add((byte)(audioRxMitRdfVergleichbar ? 1 : 0));
        daten.Add((byte)(audioRxMitRdfGleich ? 1 : 0));
        SchreibeInt32(daten, audioRxMitRdfByteAbweichungen);
        daten.Add((byte)(istVollstaendigDeckungsgleich ? 1 : 0));
        SchreibeText(daten, sperrgrund);
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// Chains the input plan checksums (0 when no diagnosis is given) with the candidate and
    /// comparison checksums, the path, the reason and both flags into one CRC.
    /// </summary>
    private static ushort BerechneAuswahlPruefsumme(
        Fb2SchmalbandAudioRxNutzdatenPlan audioRxPlan,
        Fb2SchmalbandLoopbackNutzdatenPlan loopbackPlan,
        Fb2SchmalbandAudioRxFecNutzdatenDiagnosePlan? audioRxSchattenDiagnose,
        Fb2SchmalbandRxUebergabeKandidat audioRxKandidat,
        Fb2SchmalbandRxUebergabeKandidat audioRxSchattenKandidat,
        Fb2SchmalbandRxUebergabeKandidat loopbackKandidat,
        Fb2SchmalbandRxKandidatenVergleich kandidatenVergleich,
        string aktiverPfad,
        string auswahlGrund,
        bool umschaltungFreigegeben,
        bool istGueltig)
    {
        var daten = new List<byte>();
        SchreibeUInt16(daten, audioRxPlan.PlanPruefsumme);
        SchreibeUInt16(daten, loopbackPlan.PlanPruefsumme);
        SchreibeUInt16(daten, audioRxSchattenDiagnose?.PlanPruefsumme ?? 0);
        SchreibeUInt16(daten, audioRxKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, audioRxSchattenKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, loopbackKandidat.KandidatPruefsumme);
        SchreibeUInt16(daten, kandidatenVergleich.VergleichPruefsumme);
        SchreibeText(daten, aktiverPfad);
        SchreibeText(daten, auswahlGrund);
        daten.Add((byte)(umschaltungFreigegeben ? 1 : 0));
        daten.Add((byte)(istGueltig ? 1 : 0));
        return FunkbrueckePaketCodec.Crc16Ccitt(daten.ToArray());
    }

    /// <summary>
    /// The 4-byte length prefix keeps adjacent texts apart, so "AB" followed by "C" serializes
    /// differently from "A" followed by "BC". A null value is written like an empty string.
    /// </summary>
    private static void SchreibeText(List<byte> daten, string wert)
    {
        var bytes = Encoding.UTF8.GetBytes(wert ?? string.Empty);
        SchreibeInt32(daten, bytes.Length);
        daten.AddRange(bytes);
    }

    /// <summary>
    /// Writes the high byte first: 0x1234 becomes 0x12, 0x34.
    /// </summary>
    private static void SchreibeUInt16(List<byte> daten, ushort wert)
    {
        daten.Add((byte)(wert >> 8));
        daten.Add((byte)(wert & 0xFF));
    }

    /// <summary>
    /// Writes a big-endian two's-complement value: 300 becomes 00 00 01 2C, and -1 becomes FF FF FF
    /// FF.
    /// </summary>
    private static void SchreibeInt32(List<byte> daten, int wert)
    {
        daten.Add((byte)((wert >> 24) & 0xFF));
        daten.Add((byte)((wert >> 16) & 0xFF));
        daten.Add((byte)((wert >> 8) & 0xFF));
        daten.Add((byte)(wert & 0xFF));
    }
}
