/*
 * Runs a three-station FB2 mesh round trip over a lab audio path. The origin, relay and
 * destination come from Fb2MeshPraxisRundlauf.StandardStationen. Each hop forces a frame into one
 * mode, renders it to samples, pads it with silence and decodes it again. The receiving station's
 * mesh automatic then turns the decoded frame into the next forwarding order.
 * FuehreDreiStationenRundlaufAus chains four hops out and back and expects a delivery
 * acknowledgement at the origin. The automatic-mode variant first asks the outbound automatic for
 * a mode, the acceptance check grades that run in eight points, and FuehreFehlerRueckwegAus drives
 * the relay into sending an error frame back.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.Infrastructure.Modem;

/// <summary>FB2 Mesh A-B-C mit echtem Audio-Hinweg/Rückweg.</summary>
public static partial class Fb2MeshAudioTransport
{
    /// <summary>Wählt einen gemeinsamen FB2-Modus und führt den A-B-C-Rundlauf aus.</summary>
    public static Fb2MeshAudioRundlaufErgebnis FuehreDreiStationenRundlaufMitAutomatischerModuswahlAus(
        DateTimeOffset? zeitpunkt = null,
        string? nutzlast = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        // One timestamp feeds links, measurements, evidence and the situation, so every input
        // shares the same instant; callers can pass zeitpunkt to make runs repeatable.
        var jetzt = zeitpunkt ?? DateTimeOffset.UtcNow;
        var stationen = Fb2MeshPraxisRundlauf.StandardStationen;
        var links = Fb2MeshPraxisRundlauf.ErzeugePraxisLinks(jetzt, stationen);
        var messungen = Fb2MeshPraxisRundlauf.ErzeugePraxisMessungen(jetzt, stationen);
        // This situation exists only so the automatic can pick a mode. It uses sequence 930, while
        // the inner round trip builds its own outbound order with 910.
        var lage = new Fb2MeshAutomatikLage(
            EigeneStation: stationen.Ursprung,
            EndzielRufzeichen: stationen.Ziel,
            Nutzlast: nutzlast ?? "DRINGEND: Automatische Mesh-Audio-Moduswahl mit äöüß.",
            NutzlastArt: "Text",
            Links: links,
            Messungen: messungen,
            Feldnachweise: [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Ursprung, stationen.Relais, 930)],
            Betriebsprofil: Fb2Betriebsprofil.FmNormal,
            BedienfreigabeAktiv: true,
            KanalFreiPruefungAktiv: true,
            Fb1HorchfensterAktiv: true,
            SendesicherheitOk: true,
            PttAktiv: false, SendemotorLaeuft: false,
            Jetzt: jetzt,
            Sequenznummer: 930,
            RestHops: 4);
        // If the automatic refuses, the run fails before any audio is produced, with an empty hop
        // list and no origin evaluation.
        var automatik = Fb2MeshAutomatik.BereiteAusgangsauftrag(lage);

        if (!automatik.AuftragBereit || automatik.Auftrag is null)
            return Fehlgeschlagen(
                "FB2-Mesh-Audio: automatische Moduswahl gesperrt.",
                automatik.Detail,
                [], null);

        // The chosen mode is read from the header of the frame the automatic prepared and is then
        // forced onto all four hops.
        var modus = automatik.Auftrag.Rahmen.Kopf.Modus;
        // nutzlast is passed on unchanged, so when it is null the inner method uses its own
        // default text; the default above only affects the mode choice.
        var ergebnis = FuehreDreiStationenRundlaufAus(
            modus,
            jetzt,
            nutzlast,
            labor,
            abtastrate);

        // The with-expression keeps Erfolgreich, Hops and UrsprungEmpfang. On an early failure the
        // inner status text is replaced, but its detail survives behind the mode prefix.
        return ergebnis with
        {
            Status = ergebnis.Erfolgreich
                ? $"FB2-Mesh-Audio-Rundlauf mit automatischer Moduswahl bestanden."
                : "FB2-Mesh-Audio-Rundlauf mit automatischer Moduswahl unvollständig.",
            Detail = $"Automatisch gewählt: {Fb2ModusKatalog.Hole(modus).AnzeigeName}. {ergebnis.Detail}"
        };
    }

    /// <summary>Prüft den A-B-C-Mesh-Praxiskreislauf mit Routenplan, Moduswahl, Relais, Monitor und End-to-End-ACK.</summary>
    public static Fb2MeshAudioPraxisAbnahme PruefeDreiStationenPraxisAbnahme(
        DateTimeOffset? zeitpunkt = null,
        string? nutzlast = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        var jetzt = zeitpunkt ?? DateTimeOffset.UtcNow;
        var stationen = Fb2MeshPraxisRundlauf.StandardStationen;
        // The acceptance check always runs the automatic-mode variant, with its own default
        // payload when none is given.
        var rundlauf = FuehreDreiStationenRundlaufMitAutomatischerModuswahlAus(
            jetzt, nutzlast
            ?? "DRINGEND: FB2-Mesh A-B-C-Praxisabnahme mit automatischer Zustellbestätigung und äöüß.",
            labor, abtastrate);
        var hops = rundlauf.Hops;
        // Despite its name, this checks the whole route: exactly four hops, in the order A→B, B→C,
        // C→B, B→A, with station names compared case-insensitively.
        var hinwegPasst = hops.Count == 4
            && PasstHop(hops, 0, stationen.Ursprung, stationen.Relais)
            && PasstHop(hops, 1, stationen.Relais, stationen.Ziel)
            && PasstHop(hops, 2, stationen.Ziel, stationen.Relais)
            && PasstHop(hops, 3, stationen.Relais, stationen.Ursprung);
        // Every hop gets the same forced mode, so the distinct count is 1 whenever any hop exists.
        // The set check against AutomatikModi is therefore what can actually fail.
        var einheitlicherModus = hops.Count > 0
            && hops.All(hop => Fb2MeshAutomatik.AutomatikModi.Contains(hop.Modus))
            && hops.Select(hop => hop.Modus).Distinct().Count() == 1;
        // Hops 1 and 2 must both report success and carry a decoded frame; with fewer than two
        // hops this point fails.
        var hinwegZuegestellt = hops.Count >= 2 && hops[0].Erfolgreich
            && hops[0].EmpfangenerRahmen is not null && hops[1].Erfolgreich
            && hops[1].EmpfangenerRahmen is not null;
        // The relay check reads the sender in the transmitted frame headers of hops 2 and 4.
        // ErzwingeModus carries the sender over, so this sender is the one set by the relay's
        // forwarding order.
        var relaisBetrieben = hops.Count == 4
            && hops[1].GesendeterRahmen.Kopf.Absender
                .Equals(stationen.Relais, StringComparison.OrdinalIgnoreCase)
            && hops[3].GesendeterRahmen.Kopf.Absender
                .Equals(stationen.Relais, StringComparison.OrdinalIgnoreCase);
        var rueckwegZuegestellt = hops.Count >= 4 && hops[2].Erfolgreich
            && hops[2].EmpfangenerRahmen is not null && hops[3].Erfolgreich
            && hops[3].EmpfangenerRahmen is not null;
        // The pattern needs a non-null evaluation marked delivered. It also needs no queue entry
        // and a forward of kind "Zustellbestaetigung", which mirrors the success test in
        // FuehreDreiStationenRundlaufAus.
        var endToEndAck = rundlauf.UrsprungEmpfang is { Entscheid: Fb2MeshEmpfangsEntscheid.Zugestellt }
            && rundlauf.UrsprungEmpfang.WarteschlangenEintrag is null
            && rundlauf.UrsprungEmpfang.Weiterleitung?.NutzlastArt == "Zustellbestaetigung";
        // FuehreDreiStationenRundlaufAus adds at most four hops, so with this caller the six-hop
        // limit always holds.
        var hopGrenzePasst = hops.Count <= 6;
        // Each hop needs a successful decode, a successful search and a positive duration; an
        // empty hop list counts as no evidence.
        var rfEvidenz = hops.Count > 0 && hops.All(
            hop => hop.Erfolgreich && hop.Suche.Erfolgreich && hop.DauerSekunden > 0);
        var ausgewaehlterModus = hops.Count == 0
            ? "kein Modus"
            : Fb2ModusKatalog.Hole(hops[0].Modus).AnzeigeName;
        // Each point becomes "OK" or "Sperre"; only failing points keep their next-action text.
        var punkte = new[]
        {
            Punkt("01", "Route A-B-C", hinwegPasst,
                $"{stationen.Ursprung} -> {stationen.Relais} -> {stationen.Ziel} und Rückweg über {stationen.Relais}.",
                "Routenplan muss Ursprung, Relais, Ziel und Rückweg vollständig abbilden."),
            Punkt("02", "Automatische Moduswahl", einheitlicherModus,
                $"{ausgewaehlterModus}; alle Audio-Hop(s) nutzen denselben automatisch freigegebenen FB2-Modus.",
                "Mesh-Modus aus Linkmessungen, Profil und Rückfallregel bestimmen."),
            Punkt("03", "Hinweg", hinwegZuegestellt,
                hops.Count >= 2 ? $"Hop 1 {hops[0].Status}; Hop 2 {hops[1].Status}" : "Hinweg unvollständig.",
                "Ursprung muss das Paket per Relais bis zur Zielstation übertragen."),
            Punkt("04", "Relaisbetrieb", relaisBetrieben,
                $"{stationen.Relais} sendet auf Hinweg und Rückweg als automatische Repeater-Station.",
                "Jede Station muss empfangene Mesh-Pakete automatisch weiterleiten können."),
            Punkt("05", "Rückweg", rueckwegZuegestellt,
                hops.Count >= 4 ? $"Hop 3 {hops[2].Status}; Hop 4 {hops[3].Status}" : "Rückweg unvollständig.",
                "Zielstation muss die Zustellbestätigung über das Relais zum Ursprung zurückführen."),
            Punkt("06", "Ende-zu-Ende-ACK", endToEndAck, rundlauf.UrsprungEmpfang?.Detail ?? "Keine Abschlussbewertung am Ursprung.",
                "Ursprung darf den Auftrag erst nach passender Zustellbestätigung abschließen."),
            Punkt("07", "Hop-Grenze", hopGrenzePasst, $"{hops.Count} Hop(s) genutzt; erlaubt sind bis 6 Hop(s).",
                "Route kürzen oder Hop-Grenze im beaufsichtigten Test bewusst anheben."),
            Punkt("08", "Audio-RX/TX", rfEvidenz, rfEvidenz
                ? $"{hops.Count} Audio-Hop(s) wurden gesendet, demoduliert und weiterverarbeitet."
                : rundlauf.Detail,
                "Jeder Hop braucht erfolgreichen Audio-TX, RX-Suche und dekodierten FB2-Rahmen.")
        };
        // The first failing point in list order sets the headline and the next action. Example: if
        // hop 2 fails, only two hops exist, so point 01 already fails and "Route A-B-C" is
        // reported.
        var sperre = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        var bestanden = sperre is null;
        return new Fb2MeshAudioPraxisAbnahme(
            bestanden,
            bestanden
                ? "FB2-Mesh-A-B-C-Praxisabnahme bestanden."
                : $"FB2-Mesh-A-B-C-Praxisabnahme gesperrt: {sperre!.Bereich}.",
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Punkte bestanden. {rundlauf.Detail}",
            sperre?.NaechsteAktion
                ?? "A-B-C-Mesh mit echten Stationen, niedriger Leistung und aktivem Monitorfenster nachstellen.",
            rundlauf,
            punkte);
    }

    /// <summary>F\u00fchrt den A-B-C-Audiopfad eines FB2-Mesh-Audio-Auftrags aus.</summary>
    public static Fb2MeshAudioRundlaufErgebnis FuehreDreiStationenRundlaufAus(
        Fb2UebertragungsModus modus,
        DateTimeOffset? zeitpunkt = null,
        string? nutzlast = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        var jetzt = zeitpunkt ?? DateTimeOffset.UtcNow;
        var stationen = Fb2MeshPraxisRundlauf.StandardStationen;
        var links = Fb2MeshPraxisRundlauf.ErzeugePraxisLinks(jetzt, stationen);
        var messungen = Fb2MeshPraxisRundlauf.ErzeugePraxisMessungen(jetzt, stationen);
        var hops = new List<Fb2MeshAudioHopErgebnis>();
        // One lab instance serves all hops of this run; a fresh one is created when none is given.
        labor ??= new Fb2LaborUebertragung();
        // The outbound order uses sequence 910. The relay, destination and origin steps follow
        // with 911 to 914, each with evidence for the next leg.
        var lage = new Fb2MeshAutomatikLage(
            EigeneStation: stationen.Ursprung,
            EndzielRufzeichen: stationen.Ziel,
            Nutzlast: nutzlast ?? "DRINGEND: Audio-Mesh-Rundlauf mit äöüß.",
            NutzlastArt: "Text",
            Links: links,
            Messungen: messungen,
            Feldnachweise:
            [
                Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(
                    jetzt, stationen.Ursprung, stationen.Relais, 910)
            ],
            Betriebsprofil: Fb2Betriebsprofil.FmNormal,
            BedienfreigabeAktiv: true,
            KanalFreiPruefungAktiv: true,
            Fb1HorchfensterAktiv: true,
            SendesicherheitOk: true,
            PttAktiv: false, SendemotorLaeuft: false,
            Jetzt: jetzt,
            Sequenznummer: 910,
            RestHops: 4);
        var ausgang = Fb2MeshAutomatik.BereiteAusgangsauftrag(lage);
        // A refused outbound order returns the still-empty hop list.
        if (!ausgang.AuftragBereit || ausgang.Auftrag is null)
            return Fehlgeschlagen(
                "FB2-Mesh-Audio: Ausgang gesperrt.",
                ausgang.Detail,
                hops,
                null);

        // The frame from the outbound order is re-encoded in the requested mode if its own mode
        // differs.
        var hop1 = SendeUndEmpfange(1, stationen.Ursprung, stationen.Relais,
            ausgang.Auftrag.Rahmen, modus, labor, abtastrate);
        hops.Add(hop1);
        // Each failed hop is already in the list when Fehlgeschlagen copies it, so callers see the
        // failing hop as the last entry.
        if (!hop1.Erfolgreich || hop1.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop1.Status, hop1.Detail, hops, null);

        // The relay processes the frame decoded from audio, not the originally built one, so
        // decoding errors reach the mesh logic.
        var relaisHin = Empfange(
            stationen.Relais,
            hop1.EmpfangenerRahmen!,
            links,
            messungen,
            [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Relais, stationen.Ziel, 911)],
            jetzt,
            911);
        if (!relaisHin.WeiterleitungsauftragBereit || relaisHin.Auftrag is null)
            return Fehlgeschlagen("FB2-Mesh-Audio: Relais-Hinweg gesperrt.", relaisHin.Detail, hops, null);

        var hop2 = SendeUndEmpfange(2, stationen.Relais, stationen.Ziel,
            relaisHin.Auftrag!.Rahmen, modus, labor, abtastrate);
        hops.Add(hop2);
        if (!hop2.Erfolgreich || hop2.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop2.Status, hop2.Detail, hops, null);

        // The destination must both accept delivery and prepare a forwarding order, which carries
        // the acknowledgement back.
        var ziel = Empfange(
            stationen.Ziel,
            hop2.EmpfangenerRahmen!,
            links,
            messungen,
            [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Ziel, stationen.Relais, 912)],
            jetzt,
            912);
        if (!ziel.Zugestellt || !ziel.WeiterleitungsauftragBereit || ziel.Auftrag is null)
            return Fehlgeschlagen("FB2-Mesh-Audio: Zielzustellung oder ACK-Rückweg gesperrt.",
                ziel.Detail, hops, null);

        // Hop 3 starts the return leg with the destination's order, again forced into the same
        // mode.
        var hop3 = SendeUndEmpfange(3, stationen.Ziel, stationen.Relais,
            ziel.Auftrag!.Rahmen, modus, labor, abtastrate);
        hops.Add(hop3);
        if (!hop3.Erfolgreich || hop3.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop3.Status, hop3.Detail, hops, null);

        // On the way back the relay's evidence points to the origin, with sequence 913.
        var relaisRueck = Empfange(
            stationen.Relais,
            hop3.EmpfangenerRahmen!,
            links,
            messungen,
            [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Relais, stationen.Ursprung, 913)],
            jetzt,
            913);
        if (!relaisRueck.WeiterleitungsauftragBereit || relaisRueck.Auftrag is null)
            return Fehlgeschlagen("FB2-Mesh-Audio: Relais-Rückweg gesperrt.",
                relaisRueck.Detail, hops, null);

        var hop4 = SendeUndEmpfange(4, stationen.Relais, stationen.Ursprung,
            relaisRueck.Auftrag!.Rahmen, modus, labor, abtastrate);
        hops.Add(hop4);
        if (!hop4.Erfolgreich || hop4.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop4.Status, hop4.Detail, hops, null);

        // The origin gets no field evidence because it only needs to evaluate the returning
        // acknowledgement, not forward anything.
        var ursprung = Empfange(stationen.Ursprung, hop4.EmpfangenerRahmen!, links, messungen, [],
            jetzt, 914);
        // Success needs a delivered acknowledgement that leaves no queue entry behind; any other
        // outcome reports the origin's own detail.
        var erfolgreich = ursprung.Zugestellt
            && ursprung.WarteschlangenEintrag is null
            && ursprung.Weiterleitung?.NutzlastArt == "Zustellbestaetigung";
        return new Fb2MeshAudioRundlaufErgebnis(
            erfolgreich,
            erfolgreich ? "FB2-Mesh-Audio-Rundlauf bestanden." : "FB2-Mesh-Audio-Rundlauf unvollständig.",
            erfolgreich
                ? $"{hops.Count} Audio-Hop(s) mit {Fb2ModusKatalog.Hole(modus).AnzeigeName} demoduliert und als Mesh-Hin-/Rückweg verarbeitet."
                : ursprung.Detail,
            hops.ToArray(),
            ursprung);
    }

    /// <summary>Prüft den nachweisbaren Fehlerrückweg: Ziel → Relais → Ursprung.</summary>
    public static Fb2MeshAudioRundlaufErgebnis FuehreFehlerRueckwegAus(
        Fb2UebertragungsModus modus,
        DateTimeOffset? zeitpunkt = null,
        Fb2LaborUebertragung? labor = null,
        int abtastrate = 48000)
    {
        var jetzt = zeitpunkt ?? DateTimeOffset.UtcNow;
        var stationen = Fb2MeshPraxisRundlauf.StandardStationen;
        var links = Fb2MeshPraxisRundlauf.ErzeugePraxisLinks(jetzt, stationen);
        var messungen = Fb2MeshPraxisRundlauf.ErzeugePraxisMessungen(jetzt, stationen);
        // The standard links serve only the outbound order. The relay and origin are evaluated
        // with these reduced links, which hold only relay↔origin entries.
        var rueckwegLinks = ErzeugeRueckwegLinks(jetzt, stationen);
        var rueckwegMessungen = ErzeugeRueckwegMessungen(jetzt, stationen);
        var hops = new List<Fb2MeshAudioHopErgebnis>();
        labor ??= new Fb2LaborUebertragung();
        // The arguments are positional but follow the named order used elsewhere: four flags true,
        // PTT and transmit engine false, sequence 920, four remaining hops.
        var ausgang = Fb2MeshAutomatik.BereiteAusgangsauftrag(new Fb2MeshAutomatikLage(
            stationen.Ursprung,
            stationen.Ziel,
            "DRINGEND: Audio-Mesh-Fehlerrückweg mit äöüß.",
            "Text",
            links,
            messungen,
            [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Ursprung, stationen.Relais, 920)],
            Fb2Betriebsprofil.FmNormal,
            true, true, true, true, false, false,
            jetzt, 920, 4));
        if (!ausgang.AuftragBereit || ausgang.Auftrag is null)
            return Fehlgeschlagen("FB2-Mesh-Audio-Fehlerpfad: Ausgang gesperrt.", ausgang.Detail, hops, null);

        var hop1 = SendeUndEmpfange(1, stationen.Ursprung, stationen.Relais,
            ausgang.Auftrag.Rahmen, modus, labor, abtastrate);
        hops.Add(hop1);
        if (!hop1.Erfolgreich || hop1.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop1.Status, hop1.Detail, hops, null);

        // The relay sees no link toward the destination here. It must respond by preparing an
        // error answer instead of a forward.
        var relaisFehler = Empfange(
            stationen.Relais,
            hop1.EmpfangenerRahmen!,
            rueckwegLinks,
            rueckwegMessungen,
            [Fb2MeshPraxisRundlauf.ErzeugePraxisNachweis(jetzt, stationen.Relais, stationen.Ursprung, 921)],
            jetzt,
            921);
        // Success at this step needs a queue entry of type "FB2-MESH-FEHLER" together with a ready
        // order that carries the error frame.
        if (!relaisFehler.WeiterleitungsauftragBereit
            || relaisFehler.WarteschlangenEintrag?.Typ != "FB2-MESH-FEHLER"
            || relaisFehler.Auftrag is null)
            return Fehlgeschlagen("FB2-Mesh-Audio-Fehlerpfad: Fehlerantwort nicht vorbereitet.",
                relaisFehler.Detail, hops, null);

        // The error frame goes straight back from relay to origin, so this path has only two hops.
        var hop2 = SendeUndEmpfange(2, stationen.Relais, stationen.Ursprung,
            relaisFehler.Auftrag!.Rahmen, modus, labor, abtastrate);
        hops.Add(hop2);
        if (!hop2.Erfolgreich || hop2.EmpfangenerRahmen is null)
            return Fehlgeschlagen(hop2.Status, hop2.Detail, hops, null);

        var ursprung = Empfange(
            stationen.Ursprung,
            hop2.EmpfangenerRahmen!,
            rueckwegLinks,
            rueckwegMessungen,
            [],
            jetzt,
            922);
        // The origin must accept a forward of kind "Fehler" and queue nothing; an acknowledgement
        // would not count here.
        var erfolgreich = ursprung.Zugestellt
            && ursprung.WarteschlangenEintrag is null
            && ursprung.Weiterleitung?.NutzlastArt == "Fehler";
        return new Fb2MeshAudioRundlaufErgebnis(
            erfolgreich,
            erfolgreich ? "FB2-Mesh-Audio-Fehlerrückweg bestanden." : "FB2-Mesh-Audio-Fehlerrückweg unvollständig.",
            erfolgreich
                ? $"{hops.Count} Audio-Hop(s) mit {Fb2ModusKatalog.Hole(modus).AnzeigeName} demoduliert; das Relais hat eine FB2-Mesh-Fehlerantwort zum Ursprung zurückgeführt."
                : ursprung.Detail,
            hops.ToArray(),
            ursprung);
    }

    /// <summary>
    /// Returns the same frame when the mode already matches. Otherwise it encodes a new frame from
    /// art, sequence, sender, receiver and payload with the requested mode.
    /// </summary>
    private static Fb2Rahmen ErzwingeModus(Fb2Rahmen rahmen, Fb2UebertragungsModus modus) =>
        rahmen.Kopf.Modus == modus
            ? rahmen
            : Fb2RahmenCodec.Kodiere(
                rahmen.Kopf.Art,
                modus,
                rahmen.Kopf.Sequenznummer,
                rahmen.Kopf.Absender,
                rahmen.Kopf.Empfaenger,
                rahmen.Nutzdaten);

    /// <summary>
    /// Sends one hop over the lab audio path: the frame is forced into the hop's mode, rendered to
    /// audio, padded with silence and searched again in that mode. The hop counts as successful
    /// only when the decoded frame text equals the sent one.
    /// </summary>
    private static Fb2MeshAudioHopErgebnis SendeUndEmpfange(
        int nummer,
        string vonStation,
        string anStation,
        Fb2Rahmen rahmen,
        Fb2UebertragungsModus modus,
        Fb2LaborUebertragung labor,
        int abtastrate)
    {
        // The forced frame, not the input frame, is what gets rendered and later compared.
        var gesendet = ErzwingeModus(rahmen, modus);
        var sendung = labor.ErzeugeRahmenSendung(gesendet, abtastrate);
        var puffer = BauePraxisAudioPuffer(sendung.Samples, abtastrate);
        // The search is limited to the hop's own mode and gets the expectation derived from this
        // transmission.
        var suche = labor.SucheAudioSamples(
            puffer,
            [modus],
            Fb2LaborUebertragung.ErzeugeRxErwartung(sendung),
            abtastrate);
        // BestesErgebnis is read only after a successful search.
        var empfangen = suche.Erfolgreich ? suche.BestesErgebnis.Rahmen : null;
        // The hop counts as successful only if the decoded frame text equals the forced frame's
        // text. A decode that yields a different frame counts as a failure.
        var erfolgreich = empfangen is not null
            && empfangen.RahmenText == gesendet.RahmenText;
        return new Fb2MeshAudioHopErgebnis(
            nummer,
            vonStation,
            anStation,
            modus,
            sendung.DauerSekunden,
            erfolgreich,
            erfolgreich
                ? $"FB2-Mesh-Audio-Hop {nummer} {vonStation} -> {anStation} übertragen."
                : $"FB2-Mesh-Audio-Hop {nummer} {vonStation} -> {anStation} nicht dekodiert.",
            $"{Fb2ModusKatalog.Hole(modus).AnzeigeName}, {sendung.SampleAnzahl:N0} Samples, {sendung.DauerSekunden:0.0} s; {suche.Meldung}",
            gesendet,
            empfangen,
            suche);
    }

    /// <summary>
    /// Every station uses the FM profile with the same fixed flags, so the only per-station
    /// differences are the station name, the frame, the links, the measurements, the evidence and
    /// the sequence number.
    /// </summary>
    private static Fb2MeshEmpfangsBewertung Empfange(
        string station,
        Fb2Rahmen rahmen,
        IEnumerable<MeshLink> links,
        IEnumerable<Fb2LinkModusMessung> messungen,
        IEnumerable<Fb2Feldnachweis> feldnachweise,
        DateTimeOffset jetzt,
        ushort neueSequenznummer)
        => Fb2MeshAutomatik.VerarbeiteEmpfang(new Fb2MeshEmpfangsLage(
            station,
            rahmen,
            links,
            messungen,
            feldnachweise,
            Fb2Betriebsprofil.FmNormal,
            true, true, true, true, false, false,
            jetzt,
            neueSequenznummer,
            false));

    /// <summary>
    /// Adds silence of one fifth of the sample rate on each side, so the search must locate the
    /// frame inside the buffer. Example: 48000 Hz gives 9600 samples per side, so 1000 samples
    /// become 20200.
    /// </summary>
    private static double[] BauePraxisAudioPuffer(IReadOnlyList<double> samples, int abtastrate)
    {
        // Math.Max keeps at least one silent sample when the rate is below 5.
        var stille = Math.Max(1, abtastrate / 5);
        // A new double array starts as zeros, which form the silence; only the middle is filled.
        var puffer = new double[stille + samples.Count + stille];
        for (var i = 0; i < samples.Count; i++)
            puffer[stille + i] = samples[i];
        return puffer;
    }

    /// <summary>
    /// Two links with identical values, one per direction between relay and origin, both tagged
    /// "2-FSK".
    /// </summary>
    private static MeshLink[] ErzeugeRueckwegLinks(DateTimeOffset jetzt, Fb2MeshPraxisStationen stationen) =>
    [
        new MeshLink(stationen.Relais, stationen.Ursprung, 96, 170, 1, 96, jetzt, true, "2-FSK"),
        new MeshLink(stationen.Ursprung, stationen.Relais, 96, 170, 1, 96, jetzt, true, "2-FSK")
    ];

    /// <summary>
    /// Measurements for origin and relay with identical values and mode triples, timestamped with
    /// the run's instant.
    /// </summary>
    private static Fb2LinkModusMessung[] ErzeugeRueckwegMessungen(
        DateTimeOffset jetzt,
        Fb2MeshPraxisStationen stationen) =>
    [
        new Fb2LinkModusMessung(
            stationen.Ursprung,
            Fb2UebertragungsModus.VierFsk,
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.ZweiFskRobust,
            96, 1, 180, jetzt),
        new Fb2LinkModusMessung(
            stationen.Relais,
            Fb2UebertragungsModus.VierFsk,
            Fb2UebertragungsModus.ZweiFskRobust,
            Fb2UebertragungsModus.ZweiFskRobust,
            96, 1, 180, jetzt)
    ];

    /// <summary>
    /// ToArray copies the list, so hops added later do not change a returned failure result.
    /// </summary>
    private static Fb2MeshAudioRundlaufErgebnis Fehlgeschlagen(
        string status,
        string detail,
        IReadOnlyList<Fb2MeshAudioHopErgebnis> hops,
        Fb2MeshEmpfangsBewertung? ursprungEmpfang)
        => new(false, status, detail, hops.ToArray(), ursprungEmpfang);

    /// <summary>
    /// The count check makes a missing hop count as a mismatch instead of throwing.
    /// </summary>
    private static bool PasstHop(
        IReadOnlyList<Fb2MeshAudioHopErgebnis> hops,
        int index,
        string vonStation,
        string anStation)
        => hops.Count > index
            && hops[index].VonStation.Equals(vonStation, StringComparison.OrdinalIgnoreCase)
            && hops[index].AnStation.Equals(anStation, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The "OK"/"Sperre" strings set here are the ones PruefeDreiStationenPraxisAbnahme searches
    /// and counts.
    /// </summary>
    private static Fb2MeshAudioPraxisAbnahmePunkt Punkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
        => new(nummer, bereich, ok ? "OK" : "Sperre", nachweis,
            ok ? "Keine Aktion nötig." : naechsteAktion);
}
