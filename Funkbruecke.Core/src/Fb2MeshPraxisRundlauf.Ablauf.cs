/*
 * Runs simulated FB2 mesh round trips in which each station's received frame goes to
 * Fb2MeshAutomatik.VerarbeiteEmpfang and the forwarding order it returns becomes the input of the
 * next station, first outbound to the target and then back to the origin as an acknowledgement.
 * The fixed three-station run and the free-length chain run both begin with
 * Fb2MeshAutomatik.BereiteAusgangsauftrag, record one step per transmission in a step list and
 * stop at the first blocked station. The links, mode measurements and field proofs come from the
 * synthetic generators in this class. The four-station acceptance takes the steps of a chain run
 * and checks them point by point, and the productive acceptance builds on that result and adds an
 * audio readiness flag.
 */
namespace Funkbruecke.Core.Kern;

/// <summary>
/// Automatischer Hin- und Rückweglauf über Ursprung, Relais und Ziel.
/// </summary>
public static class Fb2MeshPraxisRundlauf
{
    /// <summary>Normale Stationen des ersten automatischen Feldnachweises.</summary>
    public static readonly Fb2MeshPraxisStationen StandardStationen = new(
        "DO9QRT/P",
        "DM0RLS",
        "DK5XYZ");

    /// <summary>Standardkette des ersten FB2-Mesh-6-Hop-Praxislaufs.</summary>
    public static readonly IReadOnlyList<string> StandardSechsHopStationen =
    [
        "DO9QRT/P",
        "DM0RLS",
        "DL1ABC",
        "DK5XYZ",
        "DL2XYZ",
        "DB0TEST",
        "DF1ZIEL"
    ];

    /// <summary>Standardkette der kleinsten echten Vier-Stationen-Vermittlung.</summary>
    public static readonly IReadOnlyList<string> StandardVierStationen =
    [
        "DO9QRT/P",
        "DL1ABC",
        "DK5XYZ",
        "DM0RLS"
    ];

    /// <summary>Führt den Hin-, Ziel- und ACK-Zurückweg mit synthetischen Feldnachweisen aus.</summary>
    public static Fb2MeshPraxisRundlaufErgebnis FuehreDreiStationenRundlaufAus(
        DateTimeOffset jetzt,
        string nutzlast = "DRINGEND: Lageerkundung Abschnitt Nord abgeschlossen",
        Fb2MeshPraxisStationen? stationen = null,
        Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.FmNormal)
    {
        // A null station set falls back to StandardStationen, so the links, measurements and
        // proofs below always refer to the same three call signs.
        stationen ??= StandardStationen;
        // One confirmed proof per outbound hop, origin to relay and relay to target. Sequence
        // 0x032A formats as "FB2-FELD-PRAXIS-0810" and 0x032B as "...0811". The same two proofs
        // are passed to every receiving station except the origin.
        Fb2Feldnachweis[] nachbarNachweise =
        [
            ErzeugePraxisNachweis(jetzt, stationen.Ursprung, stationen.Relais, 0x032A),
            ErzeugePraxisNachweis(jetzt, stationen.Relais, stationen.Ziel, 0x032B)
        ];

        // Passing null for the external approval makes the internal run skip the route-proof check
        // completely, and the success detail then gets no external suffix.
        return FuehreDreiStationenRundlaufIntern(
            jetzt,
            nutzlast,
            stationen,
            betriebsprofil,
            nachbarNachweise,
            externeRoutenfreigabe: null);
    }

    /// <summary>
    /// Führt denselben Drei-Stationen-Rundlauf aus und verlangt zusätzlich
    /// bestätigte Feldnachweise für alle Hops dieser konkreten Route.
    /// </summary>
    public static Fb2MeshPraxisRundlaufErgebnis FuehreDreiStationenRundlaufMitFeldnachweisenAus(
        DateTimeOffset jetzt,
        IEnumerable<Fb2Feldnachweis> feldnachweise,
        string nutzlast = "DRINGEND: Lageerkundung Abschnitt Nord abgeschlossen",
        Fb2MeshPraxisStationen? stationen = null,
        Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.FmNormal)
    {
        // Only a null sequence is rejected here. An empty sequence is passed on, and Bewerte
        // decides whether it approves the route.
        ArgumentNullException.ThrowIfNull(feldnachweise);
        stationen ??= StandardStationen;

        // The sequence is materialized once, so the route check and every receive step see the
        // same proofs and a lazy source is enumerated only once.
        Fb2Feldnachweis[] verfuegbareNachweise = feldnachweise.ToArray();
        // The route is evaluated for exactly the three stations in chain order: origin, relay,
        // target.
        Fb2MeshRoutenFeldnachweisBewertung externeRoutenfreigabe =
            Fb2MeshRoutenFeldnachweisPruefung.Bewerte(
                [stationen.Ursprung, stationen.Relais, stationen.Ziel],
                verfuegbareNachweise);

        // The caller's proofs replace the synthetic neighbour proofs. The run uses them both as
        // neighbour proofs and as the external approval.
        return FuehreDreiStationenRundlaufIntern(
            jetzt,
            nutzlast,
            stationen,
            betriebsprofil,
            verfuegbareNachweise,
            externeRoutenfreigabe);
    }

    /// <summary>
    /// Shared core of both three-station variants. It uses fixed sequence numbers from 0x032A to
    /// 0x032E, one per station that processes the frame. Each early return passes the evaluations
    /// gathered so far, sets the later ones to null and includes only the steps recorded before the
    /// block.
    /// </summary>
    private static Fb2MeshPraxisRundlaufErgebnis FuehreDreiStationenRundlaufIntern(
        DateTimeOffset jetzt,
        string nutzlast,
        Fb2MeshPraxisStationen stationen,
        Fb2Betriebsprofil betriebsprofil,
        IReadOnlyList<Fb2Feldnachweis> nachbarNachweise,
        Fb2MeshRoutenFeldnachweisBewertung? externeRoutenfreigabe)
    {
        // Links and measurements come from the three-station overloads. One array of each is
        // shared by the outbound preparation and all four receive steps.
        MeshLink[] links = ErzeugePraxisLinks(jetzt, stationen);
        Fb2LinkModusMessung[] messungen = ErzeugePraxisMessungen(jetzt, stationen);
        // Steps are appended only after a station has produced an order, so a failed station never
        // appears in the list.
        List<Fb2MeshPraxisSchritt> schritte = [];

        // Every operator and transmit gate is set to ready and PTT and transmitter as idle, so
        // only routing, proofs and modes can block the order. RestHops starts at 4.
        Fb2MeshAutomatikBewertung ausgang = Fb2MeshAutomatik.BereiteAusgangsauftrag(
            new Fb2MeshAutomatikLage(
                stationen.Ursprung,
                stationen.Ziel,
                nutzlast,
                MeshNutzlastArt.Text,
                links,
                messungen,
                nachbarNachweise,
                betriebsprofil,
                BedienfreigabeAktiv: true,
                KanalFreiPruefungAktiv: true,
                Fb1HorchfensterAktiv: true,
                SendesicherheitOk: true,
                PttAktiv: false,
                SendemotorLaeuft: false,
                Jetzt: jetzt,
                Sequenznummer: 0x032A,
                RestHops: 4));

        // A ready flag without an order still counts as blocked. This also guarantees that
        // ausgang.Auftrag is non-null for the rest of the method.
        if (!ausgang.AuftragBereit || ausgang.Auftrag is null)
        {
            return ErzeugeErgebnis(
                bestanden: false,
                status: "FB2-Mesh-Praxisrundlauf: Ausgang gesperrt.",
                detail: ausgang.Detail,
                ausgang,
                relaisHinweg: null,
                zielEmpfang: null,
                relaisRueckweg: null,
                ursprungEmpfang: null,
                schritte);
        }

        // The external check runs after the outbound preparation, so a route blocked by missing
        // proofs still returns the outbound evaluation, but with an empty step list.
        if (externeRoutenfreigabe is not null
            && !externeRoutenfreigabe.IstFreigegeben)
        {
            return ErzeugeErgebnis(
                bestanden: false,
                status: "FB2-Mesh-Praxisrundlauf: externe Feldnachweise sperren Route.",
                detail: externeRoutenfreigabe.Detail,
                ausgang,
                relaisHinweg: null,
                zielEmpfang: null,
                relaisRueckweg: null,
                ursprungEmpfang: null,
                schritte);
        }

        // Step 1 is the origin's own transmission. Its next hop, mode and frame text come from the
        // outbound order.
        schritte.Add(ErzeugeSchritt(
            1,
            stationen.Ursprung,
            "Hinweg",
            "FB2-MESH",
            ausgang.Auftrag,
            ausgang.Status,
            ausgang.Detail));

        // The relay receives exactly the frame the origin built and must produce a forwarding
        // order toward the target.
        Fb2MeshEmpfangsBewertung relaisHinweg = Empfange(
            stationen.Relais,
            ausgang.Auftrag.Rahmen,
            links,
            messungen,
            nachbarNachweise,
            betriebsprofil,
            jetzt,
            neueSequenznummer: 0x032B);

        // Without a forwarding order there is no frame for the target, so the run ends here and
        // records the relay evaluation as the last one.
        if (!relaisHinweg.WeiterleitungsauftragBereit || relaisHinweg.Auftrag is null)
        {
            return ErzeugeErgebnis(
                bestanden: false,
                status: "FB2-Mesh-Praxisrundlauf: Relais-Hinweg gesperrt.",
                detail: relaisHinweg.Detail,
                ausgang,
                relaisHinweg,
                zielEmpfang: null,
                relaisRueckweg: null,
                ursprungEmpfang: null,
                schritte);
        }

        // Step 2 records the relay's forwarded frame on the outbound path.
        schritte.Add(ErzeugeSchritt(
            2,
            stationen.Relais,
            "Hinweg",
            "FB2-MESH",
            relaisHinweg.Auftrag,
            relaisHinweg.Status,
            relaisHinweg.Detail));

        // The target gets the relay's forwarded frame. It has to deliver the payload locally and
        // also produce an order, which is the acknowledgement for the return path.
        Fb2MeshEmpfangsBewertung zielEmpfang = Empfange(
            stationen.Ziel,
            relaisHinweg.Auftrag.Rahmen,
            links,
            messungen,
            nachbarNachweise,
            betriebsprofil,
            jetzt,
            neueSequenznummer: 0x032C);

        // All three conditions must hold. Delivery without an ACK order, or an ACK order without
        // delivery, stops the run with the same status text.
        if (!zielEmpfang.Zugestellt
            || !zielEmpfang.WeiterleitungsauftragBereit
            || zielEmpfang.Auftrag is null)
        {
            return ErzeugeErgebnis(
                bestanden: false,
                status: "FB2-Mesh-Praxisrundlauf: Zielzustellung oder Rückweg gesperrt.",
                detail: zielEmpfang.Detail,
                ausgang,
                relaisHinweg,
                zielEmpfang,
                relaisRueckweg: null,
                ursprungEmpfang: null,
                schritte);
        }

        // The target's transmission is already labelled "Rückweg" with type FB2-MESH-ACK. The
        // four-station acceptance relies on this when it counts return-path steps.
        schritte.Add(ErzeugeSchritt(
            3,
            stationen.Ziel,
            "Rückweg",
            "FB2-MESH-ACK",
            zielEmpfang.Auftrag,
            zielEmpfang.Status,
            zielEmpfang.Detail));

        // The relay receives the target's ACK frame and has to forward it toward the origin.
        Fb2MeshEmpfangsBewertung relaisRueckweg = Empfange(
            stationen.Relais,
            zielEmpfang.Auftrag.Rahmen,
            links,
            messungen,
            nachbarNachweise,
            betriebsprofil,
            jetzt,
            neueSequenznummer: 0x032D);

        // A relay that does not forward the ACK ends the run before the origin, so ursprungEmpfang
        // stays null in the result.
        if (!relaisRueckweg.WeiterleitungsauftragBereit || relaisRueckweg.Auftrag is null)
        {
            return ErzeugeErgebnis(
                bestanden: false,
                status: "FB2-Mesh-Praxisrundlauf: Relais-Rückweg gesperrt.",
                detail: relaisRueckweg.Detail,
                ausgang,
                relaisHinweg,
                zielEmpfang,
                relaisRueckweg,
                ursprungEmpfang: null,
                schritte);
        }

        // Step 4 is the relay's forwarded acknowledgement on the return path.
        schritte.Add(ErzeugeSchritt(
            4,
            stationen.Relais,
            "Rückweg",
            "FB2-MESH-ACK",
            relaisRueckweg.Auftrag,
            relaisRueckweg.Status,
            relaisRueckweg.Detail));

        // The origin is the last receiver and receives with an empty proof list. No forwarding
        // order of its own is evaluated after this step.
        Fb2MeshEmpfangsBewertung ursprungEmpfang = Empfange(
            stationen.Ursprung,
            relaisRueckweg.Auftrag.Rahmen,
            links,
            messungen,
            feldnachweise: [],
            betriebsprofil,
            jetzt,
            neueSequenznummer: 0x032E);

        // Step 5 is built directly because the origin has no order. Next hop is the origin itself,
        // and mode and frame text come from the relay's return order. The step is recorded
        // whatever the receive result is.
        schritte.Add(new Fb2MeshPraxisSchritt(
            Nummer: 5,
            Station: stationen.Ursprung,
            Richtung: "Rückweg",
            Typ: "FB2-MESH-ACK-RX",
            NaechsterHop: stationen.Ursprung,
            Modus: relaisRueckweg.Auftrag.Modus,
            RahmenText: relaisRueckweg.Auftrag.Rahmen.RahmenText,
            Status: ursprungEmpfang.Status,
            Detail: ursprungEmpfang.Detail));

        // A null Weiterleitung makes the null-conditional comparison false. An ACK that was
        // delivered but still left a queue entry also counts as incomplete.
        bool vollstaendig = ursprungEmpfang.Zugestellt
            && ursprungEmpfang.WarteschlangenEintrag is null
            && ursprungEmpfang.Weiterleitung?.NutzlastArt == MeshNutzlastArt.Zustellbestaetigung;

        bool bestanden = vollstaendig;
        string status = bestanden ? "FB2-Mesh-Praxisrundlauf bestanden." : "FB2-Mesh-Praxisrundlauf unvollständig.";
        // On success the detail names both paths, and the proof-checked variant appends the
        // external approval detail. On failure the origin's receive detail is reported unchanged.
        string detail = bestanden
            ? $"{stationen.Ursprung} -> {stationen.Relais} -> {stationen.Ziel} und Rückweg {stationen.Ziel} -> {stationen.Relais} -> {stationen.Ursprung} "
              + "wurden mit zwei bestätigten Nachbar-QSOs als FB2-Mesh-Rahmen verarbeitet."
              + (externeRoutenfreigabe is null
                  ? string.Empty
                  : " Externe Feldnachweise: " + externeRoutenfreigabe.Detail)
            : ursprungEmpfang.Detail;

        return ErzeugeErgebnis(
            bestanden,
            status,
            detail,
            ausgang,
            relaisHinweg,
            zielEmpfang,
            relaisRueckweg,
            ursprungEmpfang,
            schritte);
    }

    /// <summary>
    /// Führt einen automatischen Hin- und Rückweglauf über eine beliebige Kette aus.
    /// </summary>
    /// <remarks>
    /// Innere Stationen erhalten jeweils Nachweise zu beiden benachbarten Stationen.
    /// </remarks>
    public static Fb2MeshPraxisRundlaufErgebnis FuehreSechsHopRundlaufAus(
        DateTimeOffset jetzt,
        string nutzlast = "DRINGEND: 6-Hop-Lageerkundung bis zur Zielstation abgeschlossen",
        IReadOnlyList<string>? stationen = null,
        Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.FmNormal)
    {
        // The default chain has seven stations, which gives six hops in each direction.
        stationen ??= StandardSechsHopStationen;
        // The chain run takes any list of two or more distinct stations. "SechsHop" only names the
        // default.
        return FuehreStationenketteRundlaufAus(
            jetzt,
            nutzlast,
            stationen,
            betriebsprofil);
    }

    /// <summary>
    /// Prüft die kleinste praktisch nützliche Mesh-Kette mit zwei echten Zwischenstationen.
    /// </summary>
    /// <remarks>
    /// Der Test verlangt ausdrücklich die Ketteninnere B-C und verbietet einen direkten
    /// A-D-Sprung. Damit ist das normale Vermitteln über 1-2 Relais geprüft, ohne den
    /// kleinen Drei-Stationen-Sonderfall als einzigen Feldnachweis zu verwenden.
    /// </remarks>
    public static Fb2MeshVierStationenAbnahme PruefeVierStationenRoute(
        DateTimeOffset jetzt,
        string nutzlast = "DRINGEND: A-D-Mesh über B und C abgeschlossen",
        IReadOnlyList<string>? stationen = null,
        Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.FmNormal)
    {
        // The chain is normalized before counting, so blank entries are dropped first. For
        // example, five entries with one blank still pass as four stations. Duplicates or fewer
        // than two stations throw inside NormalisiereStationenkette before this count check.
        string[] kette = NormalisiereStationenkette(stationen ?? StandardVierStationen);
        if (kette.Length != 4)
        {
            // Any length other than four after normalization is rejected before a run starts,
            // because the checks below index kette[0] to kette[3].
            throw new ArgumentException(
                "Die Vier-Stationen-Abnahme erwartet genau vier Stationen.",
                nameof(stationen));
        }

        // The already normalized chain is normalized again inside the run. Trim and upper-casing
        // leave it unchanged, so step station names match kette.
        Fb2MeshPraxisRundlaufErgebnis rundlauf = FuehreStationenketteRundlaufAus(
            jetzt,
            nutzlast,
            kette,
            betriebsprofil);

        // Outbound steps are selected only by their direction label. For A-B-C-D these are the
        // transmissions of A, B and C.
        Fb2MeshPraxisSchritt[] hinwegSchritte = rundlauf.Schritte
            .Where(schritt => schritt.Richtung == "Hinweg")
            .ToArray();
        // The receive-only record at the origin is excluded, so the return steps are the
        // transmissions of D (ACK), C and B.
        Fb2MeshPraxisSchritt[] rueckwegSchritte = rundlauf.Schritte
            .Where(schritt => schritt.Richtung == "Rückweg" && schritt.Typ != "FB2-MESH-ACK-RX")
            .ToArray();
        // Null when the run stopped before the origin. The return check below then fails through
        // the "== true" comparison.
        Fb2MeshPraxisSchritt? ursprungRx = rundlauf.Schritte.LastOrDefault(
            schritt => schritt.Typ == "FB2-MESH-ACK-RX");
        // The transmitting steps, outbound then return. A complete four-station run gives 3 + 3 =
        // 6.
        Fb2MeshPraxisSchritt[] senderecht = hinwegSchritte
            .Concat(rueckwegSchritte)
            .ToArray();

        // Each outbound step is matched by position, sender and next hop, case-insensitively. For
        // A-B-C-D that means A→B, B→C and C→D.
        bool hinwegKorrekt = hinwegSchritte.Length == 3
            && IstKettenSchritt(hinwegSchritte[0], kette[0], kette[1])
            && IstKettenSchritt(hinwegSchritte[1], kette[1], kette[2])
            && IstKettenSchritt(hinwegSchritte[2], kette[2], kette[3]);

        // The return must mirror the outbound path (D→C, C→B, B→A) and end with the receive record
        // at A.
        bool rueckwegKorrekt = rueckwegSchritte.Length == 3
            && IstKettenSchritt(rueckwegSchritte[0], kette[3], kette[2])
            && IstKettenSchritt(rueckwegSchritte[1], kette[2], kette[1])
            && IstKettenSchritt(rueckwegSchritte[2], kette[1], kette[0])
            && ursprungRx?.Station.Equals(kette[0], StringComparison.OrdinalIgnoreCase) == true;

        // Each inner station must transmit exactly twice, once on each path. A relay that sends
        // more than once per direction also fails.
        bool zweiRelaisSichtbar = senderecht.Count(
                schritt => schritt.Station.Equals(kette[1], StringComparison.OrdinalIgnoreCase)) == 2
            && senderecht.Count(
                schritt => schritt.Station.Equals(kette[2], StringComparison.OrdinalIgnoreCase)) == 2;

        // Only outbound steps from A addressed directly to D count. Return steps and the receive
        // record cannot trigger this check.
        bool kein_direktsprung = !rundlauf.Schritte.Any(schritt =>
            schritt.Richtung == "Hinweg"
            && schritt.Station.Equals(kette[0], StringComparison.OrdinalIgnoreCase)
            && schritt.NaechsterHop.Equals(kette[3], StringComparison.OrdinalIgnoreCase));

        // Six transmissions is the limit, and a complete four-station run uses exactly six.
        bool hopGrenze = senderecht.Length <= 6;

        // The length guard matters because All would return true on an empty array, and an aborted
        // run with no steps must not pass.
        bool automatikmodus = senderecht.Length > 0
            && senderecht.All(schritt => Fb2MeshAutomatik.AutomatikModi.Contains(schritt.Modus));

        // Besides the run's own success, the origin's receive decision has to be Zugestellt and
        // its payload has to be a delivery confirmation.
        bool ackWirklichAmUrsprung = rundlauf.Bestanden
            && rundlauf.UrsprungEmpfang?.Entscheid == Fb2MeshEmpfangsEntscheid.Zugestellt
            && rundlauf.UrsprungEmpfang.Weiterleitung?.NutzlastArt == MeshNutzlastArt.Zustellbestaetigung;

        // Seven points in a fixed order. VierPunkt turns each boolean into "OK" or "Sperre" and
        // drops the next action for passed points.
        Fb2MeshVierStationenPunkt[] punkte =
        [
            VierPunkt(
                "01",
                "Hinweg A-B-C-D",
                hinwegKorrekt,
                $"{kette[0]} -> {kette[1]} -> {kette[2]} -> {kette[3]}.",
                "Hinweg muss über beide Relaisstationen laufen."),
            VierPunkt(
                "02",
                "Rückweg D-C-B-A",
                rueckwegKorrekt,
                $"{kette[3]} -> {kette[2]} -> {kette[1]} -> {kette[0]} mit ACK am Ursprung.",
                "Zustellbestätigung muss über dieselbe Kette zurücklaufen."),
            VierPunkt(
                "03",
                "Relais B und C",
                zweiRelaisSichtbar,
                $"{kette[1]} und {kette[2]} senden jeweils auf Hin- und Rückweg.",
                "Beide Zwischenstationen müssen automatisch als Repeater arbeiten."),
            VierPunkt(
                "04",
                "Kein Direktsprung",
                kein_direktsprung,
                "A sendet nicht direkt an D, sondern an den nächsten Hop.",
                "Pakete immer nur an den berechneten nächsten Hop adressieren."),
            VierPunkt(
                "05",
                "Hop-Grenze",
                hopGrenze,
                $"{senderecht.Length} Funkhop(s) genutzt; erlaubt sind maximal 6.",
                "Route kürzen oder den Auftrag nicht automatisch senden."),
            VierPunkt(
                "06",
                "Modus und Profil",
                automatikmodus,
                senderecht.Length == 0
                    ? "Keine Sendeschritte vorhanden."
                    : $"Modus {Fb2ModusKatalog.Hole(senderecht[0].Modus).AnzeigeName}; "
                      + $"{senderecht.Length} Sendeschritte.",
                "Jeder Hop muss einen freigegebenen FB2-Automatikmodus verwenden."),
            VierPunkt(
                "07",
                "Ende-zu-Ende-ACK",
                ackWirklichAmUrsprung,
                rundlauf.UrsprungEmpfang?.Detail ?? rundlauf.Detail,
                "Ursprung darf erst nach Rückweg-ACK abschließen.")
        ];

        // The first blocked point in list order determines the status text and the suggested next
        // action.
        Fb2MeshVierStationenPunkt? sperre = punkte.FirstOrDefault(
            punkt => punkt.Status == "Sperre");
        bool bestanden = sperre is null;
        string status = bestanden
            ? "FB2-Mesh A-D über B/C bestanden."
            : $"FB2-Mesh A-D über B/C gesperrt: {sperre!.Bereich}.";
        // For example, six passing points give "6/7 Punkte bestanden." followed by the run detail.
        string detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} "
                        + $"Punkte bestanden. {rundlauf.Detail}";
        // The general field-test suggestion is used only when no point is blocked.
        string naechsteAktion = sperre?.NaechsteAktion
            ?? "A-D-Mesh mit vier Stationen im Feldtest nachstellen und FB2L-Karte beobachten.";

        return new Fb2MeshVierStationenAbnahme(
            bestanden,
            status,
            detail,
            naechsteAktion,
            rundlauf,
            kette,
            punkte);
    }

    /// <summary>
    /// Bewertet die produktive Mesh-Kette Ursprung -> Relais -> Relais -> Ziel -> zurück.
    /// </summary>
    /// <remarks>
    /// Die Prüfung baut auf der Vier-Stationen-Route auf und ergänzt sie um die lokale
    /// Audio-I/O-Bereitschaft.
    /// </remarks>
    public static Fb2MeshProduktivKetteAbnahme PruefeProduktiveVierStationenKette(
        DateTimeOffset jetzt,
        string nutzlast = "DRINGEND: produktiver A-D-Meshlauf über B und C abgeschlossen",
        IReadOnlyList<string>? stationen = null,
        Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.FmNormal,
        bool audioIoBereit = true)
    {
        // The route check runs first. Its argument exceptions for a wrong station count propagate
        // to the caller unchanged.
        Fb2MeshVierStationenAbnahme route = PruefeVierStationenRoute(
            jetzt,
            nutzlast,
            stationen,
            betriebsprofil);

        // Here transmitting steps are selected by type rather than direction. The receive record
        // is the only step with type FB2-MESH-ACK-RX.
        Fb2MeshPraxisSchritt[] senderecht = route.Rundlauf.Schritte
            .Where(schritt => schritt.Typ != "FB2-MESH-ACK-RX")
            .ToArray();
        Fb2MeshPraxisSchritt[] hinweg = senderecht
            .Where(schritt => schritt.Richtung == "Hinweg")
            .ToArray();
        Fb2MeshPraxisSchritt[] rueckweg = senderecht
            .Where(schritt => schritt.Richtung == "Rückweg")
            .ToArray();

        // Exactly six transmissions are required, each with a non-blank frame text. A shorter
        // aborted run fails even when its existing frames have text.
        bool hopWarteschlangen = senderecht.Length == 6
            && senderecht.All(schritt => !string.IsNullOrWhiteSpace(schritt.RahmenText));

        // This and the next flag reuse route points by their exact Bereich text, so renaming an
        // area in PruefeVierStationenRoute changes these results as well.
        bool relaybetrieb = route.Punkte.Any(punkt =>
            punkt.Bereich == "Relais B und C" && punkt.Status == "OK");

        bool adressierung = route.Punkte.Any(punkt =>
            punkt.Bereich == "Kein Direktsprung" && punkt.Status == "OK");

        // These are the same three conditions the run uses for completeness, read from the
        // origin's receive evaluation. The run's own Bestanden flag is not required here.
        bool ackAmUrsprung = route.Rundlauf.UrsprungEmpfang?.Entscheid
                                == Fb2MeshEmpfangsEntscheid.Zugestellt
            && route.Rundlauf.UrsprungEmpfang.Weiterleitung?.NutzlastArt
                == MeshNutzlastArt.Zustellbestaetigung
            && route.Rundlauf.UrsprungEmpfang.WarteschlangenEintrag is null;

        // Eight points. ProduktivKettePunkt maps each boolean to "OK" or "Sperre" in the same way
        // as the four-station points.
        Fb2MeshProduktivKettePunkt[] punkte =
        [
            ProduktivKettePunkt(
                "01",
                "Ausgangswarteschlange",
                route.Rundlauf.Ausgang.AuftragBereit
                    && route.Rundlauf.Ausgang.WarteschlangenEintrag is not null,
                route.Rundlauf.Ausgang.Detail,
                "Ursprung darf nur einen geprüften Mesh-Auftrag in die Warteschlange legen."),
            ProduktivKettePunkt(
                "02",
                "Hop-Warteschlangen",
                hopWarteschlangen,
                $"{senderecht.Length} ausgehende Mesh-Rahmen mit Rahmentext vorhanden.",
                "Jeder Hop muss aus einem konkreten Warteschlangenrahmen senden."),
            ProduktivKettePunkt(
                "03",
                "Relaisbetrieb",
                relaybetrieb,
                $"{route.Stationenkette[1]} und {route.Stationenkette[2]} senden automatisch auf Hin- und Rückweg.",
                "Zwischenstationen als automatische Repeater betreiben."),
            ProduktivKettePunkt(
                "04",
                "Adressierung",
                adressierung && hinweg.Length == 3 && rueckweg.Length == 3,
                $"Hinweg {hinweg.Length} Hop(s), Rückweg {rueckweg.Length} Hop(s).",
                "Immer nur an den nächsten Hop adressieren."),
            ProduktivKettePunkt(
                "05",
                "Hop-Grenze",
                senderecht.Length <= 6,
                $"{senderecht.Length} Sendeschritte; Grenze 6.",
                "Längere Routen nicht automatisch senden."),
            ProduktivKettePunkt(
                "06",
                "Automatikmodus",
                senderecht.All(schritt => Fb2MeshAutomatik.AutomatikModi.Contains(schritt.Modus)),
                senderecht.Length == 0
                    ? "Keine Sendeschritte."
                    : string.Join(
                        ", ",
                        senderecht.Select(schritt => Fb2ModusKatalog.Hole(schritt.Modus).Kurzname)
                            .Distinct()),
                "Jeder Hop muss einen freigegebenen FB2-Automatikmodus nutzen."),
            ProduktivKettePunkt(
                "07",
                "Rückweg-ACK",
                ackAmUrsprung,
                route.Rundlauf.UrsprungEmpfang?.Detail ?? "Kein Ursprung-ACK.",
                "Auftrag am Ursprung erst nach Zustellbestätigung abschließen."),
            ProduktivKettePunkt(
                "08",
                "Audio-I/O",
                audioIoBereit,
                audioIoBereit
                    ? "Audio-I/O ist für Mesh-TX/RX bereit."
                    : "Audio-I/O ist für Mesh-TX/RX nicht bereit.",
                "Audioeingang, Audioausgang und Dauer-RX vor automatischer Mesh-Weiterleitung aktivieren.")
        ];

        // The first blocked point in list order provides the status area and the next action.
        Fb2MeshProduktivKettePunkt? sperre = punkte.FirstOrDefault(
            punkt => punkt.Status == "Sperre");
        // The route result is required as well, so a block that exists only in the four-station
        // points, such as the return order, still fails the chain. In that case the status names
        // "Vier-Stationen-Route".
        bool bestanden = sperre is null && route.IstBestanden;
        string status = bestanden
            ? "FB2-Mesh-Produktivkette A-D über B/C bereit."
            : $"FB2-Mesh-Produktivkette gesperrt: {sperre?.Bereich ?? "Vier-Stationen-Route"}.";
        // For example, eight passing points give "8/8 Produktivpunkte bestanden." followed by the
        // route detail.
        string detail = $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} "
                        + $"Produktivpunkte bestanden. {route.Detail}";
        string naechsteAktion = sperre?.NaechsteAktion
            ?? "Produktive Mesh-Kette im beaufsichtigten Vier-Stationen-Feldtest nachstellen.";

        return new Fb2MeshProduktivKetteAbnahme(
            bestanden,
            status,
            detail,
            naechsteAktion,
            route,
            audioIoBereit,
            punkte);
    }

    /// <summary>Synthetische Linkbewertung der sechs erlaubten Richtungen.</summary>
    public static MeshLink[] ErzeugePraxisLinks(
        DateTimeOffset jetzt,
        Fb2MeshPraxisStationen? stationen = null)
    {
        // The defaults match the station set used by the fixed three-station run, so links and
        // proofs line up.
        stationen ??= StandardStationen;

        // Origin–relay and relay–target get links in both directions with the strong figures 96
        // and 95. The detour through DL1ABC is entered one way only (origin→DL1ABC→target) with
        // the weaker figures 75 and 72.
        return
        [
            new MeshLink(stationen.Ursprung, stationen.Relais, 96, 170, 1, 96, jetzt, true, "2-FSK"),
            new MeshLink(stationen.Relais, stationen.Ursprung, 96, 170, 1, 96, jetzt, true, "2-FSK"),
            new MeshLink(stationen.Relais, stationen.Ziel, 95, 180, 1, 95, jetzt, true, "2-FSK"),
            new MeshLink(stationen.Ziel, stationen.Relais, 95, 180, 1, 95, jetzt, true, "2-FSK"),
            new MeshLink(stationen.Ursprung, "DL1ABC", 75, 700, 8, 75, jetzt, true, "2-FSK"),
            new MeshLink("DL1ABC", stationen.Ziel, 72, 740, 10, 72, jetzt, true, "2-FSK")
        ];
    }

    /// <summary>Synthetische Linkbewertung für eine beliebige Mesh-Kette.</summary>
    /// <remarks>
    /// Beide Richtungen werden als normale Meshkanten eingetragen. Dadurch prüft der
    /// Rundlauf den reversen Rückweg nicht nur inhaltlich, sondern auch mit echter
    /// FB2-Warteschlangen- und Adressierungslogik.
    /// </remarks>
    public static MeshLink[] ErzeugePraxisLinks(
        DateTimeOffset jetzt,
        IReadOnlyList<string> stationen)
    {
        // Normalization applies the same rules as the run, so links use the same upper-cased call
        // signs as the steps.
        string[] kette = NormalisiereStationenkette(stationen);
        List<MeshLink> links = [];

        // One pair of links per adjacent pair of stations. n stations give 2·(n−1) links and no
        // shortcuts between non-neighbours.
        for (int index = 0; index < kette.Length - 1; index++)
        {
            // Quality drops by one per hop down to a floor of 88. Index 0 gives 97, index 3 gives
            // 94, and index 9 and later give 88.
            int qualitaet = Math.Max(88, 97 - index);
            // Integer division raises this value every second hop up to a cap of 4. Indices 0–1
            // give 1, 2–3 give 2, 4–5 give 3, and 6 or later give 4.
            int hopSnr = Math.Min(4, 1 + index / 2);
            // Grows linearly without a cap: 165, 180, 195 and so on for index 0, 1, 2.
            int rssi = 165 + index * 15;

            links.Add(new MeshLink(
                kette[index],
                kette[index + 1],
                qualitaet,
                rssi,
                hopSnr,
                qualitaet,
                jetzt,
                true,
                "2-FSK"));

            // The reverse link copies the forward figures, so the return path sees the same
            // quality as the outbound path.
            links.Add(new MeshLink(
                kette[index + 1],
                kette[index],
                qualitaet,
                rssi,
                hopSnr,
                qualitaet,
                jetzt,
                true,
                "2-FSK"));
        }

        return links.ToArray();
    }

    /// <summary>Synthetische FB2-Messungen mit konservativer Modusdecke.</summary>
    public static Fb2LinkModusMessung[] ErzeugePraxisMessungen(
        DateTimeOffset jetzt,
        Fb2MeshPraxisStationen? stationen = null)
    {
        // The defaults match the station set of ErzeugePraxisLinks for three stations.
        stationen ??= StandardStationen;

        // The three chain stations share the same mode triple. The DL1ABC entry uses lower modes
        // and repeats its weaker link figures 72, 10 and 740.
        return
        [
            new Fb2LinkModusMessung(
                stationen.Relais, Fb2UebertragungsModus.AchtFsk, Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.VierFsk, 96, 1, 180, jetzt),
            new Fb2LinkModusMessung(
                stationen.Ziel, Fb2UebertragungsModus.AchtFsk, Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.VierFsk, 95, 1, 190, jetzt),
            new Fb2LinkModusMessung(
                stationen.Ursprung, Fb2UebertragungsModus.AchtFsk, Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.VierFsk, 96, 1, 180, jetzt),
            new Fb2LinkModusMessung(
                "DL1ABC", Fb2UebertragungsModus.VierFsk, Fb2UebertragungsModus.ZweiFskRobust,
                Fb2UebertragungsModus.ZweiFskRobust, 72, 10, 740, jetzt)
        ];
    }

    /// <summary>Synthetische Modusmessungen für eine beliebige Mesh-Kette.</summary>
    public static Fb2LinkModusMessung[] ErzeugePraxisMessungen(
        DateTimeOffset jetzt,
        IReadOnlyList<string> stationen)
    {
        // Normalization gives one measurement per call sign in the same spelling as the links.
        string[] kette = NormalisiereStationenkette(stationen);

        // One measurement per station in chain order. It uses the same quality and second-figure
        // formulas as the links, but the last figure starts at 170 instead of 165, so index 0
        // gives 97, 1 and 170.
        return kette
            .Select((rufzeichen, index) => new Fb2LinkModusMessung(
                rufzeichen,
                Fb2UebertragungsModus.AchtFsk,
                Fb2UebertragungsModus.VierFsk,
                Fb2UebertragungsModus.VierFsk,
                Math.Max(88, 97 - index),
                Math.Min(4, 1 + index / 2),
                170 + index * 15,
                jetzt))
            .ToArray();
    }

    /// <summary>Sichtbarer, geprüfter QSO-Nachweis für Praxisläufe.</summary>
    public static Fb2Feldnachweis ErzeugePraxisNachweis(
        DateTimeOffset jetzt,
        string eigeneStation,
        string gegenstation,
        ushort sequenznummer)
    {
        // The sequence number supplies the proof id suffix and the sequence field. The header and
        // payload checksums add fixed offsets and wrap within ushort.
        return new Fb2Feldnachweis(
            NachweisId: $"FB2-FELD-PRAXIS-{sequenznummer:0000}",
            ErfasstAm: jetzt,
            EigeneStation: eigeneStation,
            Gegenstation: gegenstation,
            Frequenz: "145.550 MHz",
            Betriebsart: "FM-DATA",
            Modus: "OFDM normal",
            Sequenznummer: sequenznummer,
            KopfPruefsumme: unchecked((ushort)(0x1200 + sequenznummer)),
            NutzdatenPruefsumme: unchecked((ushort)(0x3400 + sequenznummer)),
            Ergebnis: Fb2FeldnachweisErgebnis.QsoBestaetigt,
            EchteFunkstrecke: true,
            TestleitungBestaetigt: true,
            Quelle: "FB2-Mesh-Praxisrundlauf",
            Bemerkung: "Automatischer Prüfpfad für Hin- und Rückweg.");
    }

    /// <summary>
    /// Builds the round trip over any chain with a single counter starting at 0x035C. Every
    /// NaechsteSequenz call takes the next value, so proof ids and frame sequence numbers
    /// alternate. The first proof is 0x035C, the outbound order 0x035D, then proof 0x035E and new
    /// sequence 0x035F at the first relay.
    /// </summary>
    private static Fb2MeshPraxisRundlaufErgebnis FuehreStationenketteRundlaufAus(
        DateTimeOffset jetzt,
        string nutzlast,
        IReadOnlyList<string> stationen,
        Fb2Betriebsprofil betriebsprofil)
    {
        string[] kette = NormalisiereStationenkette(stationen);
        MeshLink[] links = ErzeugePraxisLinks(jetzt, kette);
        Fb2LinkModusMessung[] messungen = ErzeugePraxisMessungen(jetzt, kette);
        List<Fb2MeshPraxisSchritt> schritte = [];
        // The counter is local to one run, so repeated calls produce the same numbers and proof
        // ids.
        ushort sequenznummer = 0x035C;
        string ursprung = kette[0];
        // The last entry is the target, and each entry between the first and the last acts as a
        // relay.
        string ziel = kette[^1];

        // The origin gets a single proof, toward kette[1]. The proof argument is evaluated before
        // Sequenznummer, so it uses the lower counter value. RestHops equals the hop count, for
        // example 6 for seven stations.
        Fb2MeshAutomatikBewertung ausgang = Fb2MeshAutomatik.BereiteAusgangsauftrag(
            new Fb2MeshAutomatikLage(
                ursprung,
                ziel,
                nutzlast,
                MeshNutzlastArt.Text,
                links,
                messungen,
                [
                    ErzeugePraxisNachweis(
                        jetzt,
                        ursprung,
                        kette[1],
                        NaechsteSequenz(ref sequenznummer))
                ],
                betriebsprofil,
                BedienfreigabeAktiv: true,
                KanalFreiPruefungAktiv: true,
                Fb1HorchfensterAktiv: true,
                SendesicherheitOk: true,
                PttAktiv: false,
                SendemotorLaeuft: false,
                Jetzt: jetzt,
                Sequenznummer: NaechsteSequenz(ref sequenznummer),
                RestHops: kette.Length - 1));

        // The status text always says "6-Hop", whatever the actual chain length.
        if (!ausgang.AuftragBereit || ausgang.Auftrag is null)
        {
            return ErzeugeErgebnis(
                false,
                "FB2-Mesh-6-Hop-Praxisrundlauf: Ausgang gesperrt.",
                ausgang.Detail,
                ausgang,
                null,
                null,
                null,
                null,
                schritte);
        }

        // Carries the current order from one station to the next. Each receiver is given the frame
        // of the previous station's order.
        Fb2MeshAuftrag aktuellerAuftrag = ausgang.Auftrag;
        schritte.Add(ErzeugeSchritt(1, ursprung, "Hinweg", "FB2-MESH", aktuellerAuftrag, ausgang.Status, ausgang.Detail));

        // The four result slots hold the first outbound relay, the target, the most recent return
        // relay and the origin. Slots not reached stay null when the run stops early.
        Fb2MeshEmpfangsBewertung? relaisHinweg = null;
        Fb2MeshEmpfangsBewertung? zielEmpfang = null;
        Fb2MeshEmpfangsBewertung? relaisRueckweg = null;
        Fb2MeshEmpfangsBewertung? ursprungRx = null;

        // Outbound loop over every receiving station. Relays get a proof toward the next station,
        // and the target gets one toward its predecessor because its order is the ACK going back.
        for (int hop = 1; hop < kette.Length; hop++)
        {
            string empfangsstation = kette[hop];
            bool istZiel = hop == kette.Length - 1;
            // For A-B-C-D: B is proven toward C, C toward D, and D toward C.
            string gegenstation = istZiel ? kette[hop - 1] : kette[hop + 1];

            Fb2MeshEmpfangsBewertung bewertung = Empfange(
                empfangsstation,
                aktuellerAuftrag.Rahmen,
                links,
                messungen,
                [
                    ErzeugePraxisNachweis(
                        jetzt,
                        empfangsstation,
                        gegenstation,
                        NaechsteSequenz(ref sequenznummer))
                ],
                betriebsprofil,
                jetzt,
                neueSequenznummer: NaechsteSequenz(ref sequenznummer));

            if (!istZiel)
            {
                // ??= keeps only the first relay's evaluation. Later relays leave the slot
                // unchanged, even when they are the one that fails.
                relaisHinweg ??= bewertung;
                if (!bewertung.WeiterleitungsauftragBereit || bewertung.Auftrag is null)
                {
                    return ErzeugeErgebnis(
                        false,
                        "FB2-Mesh-6-Hop-Praxisrundlauf: Hinweg gesperrt.",
                        bewertung.Detail,
                        ausgang,
                        relaisHinweg,
                        zielEmpfang,
                        relaisRueckweg,
                        ursprungRx,
                        schritte);
                }

                // Replacing the order here means the next station receives this relay's forwarded
                // frame instead of the origin's.
                aktuellerAuftrag = bewertung.Auftrag;
                // Step numbers come from the list length, so they stay consecutive no matter which
                // branch added the previous step.
                schritte.Add(ErzeugeSchritt(
                    schritte.Count + 1,
                    empfangsstation,
                    "Hinweg",
                    "FB2-MESH",
                    aktuellerAuftrag,
                    bewertung.Status,
                    bewertung.Detail));
            }
            else
            {
                zielEmpfang = bewertung;
                // As in the three-station run, the target must both deliver the payload and
                // produce the ACK order.
                if (!bewertung.Zugestellt
                    || !bewertung.WeiterleitungsauftragBereit
                    || bewertung.Auftrag is null)
                {
                    return ErzeugeErgebnis(
                        false,
                        "FB2-Mesh-6-Hop-Praxisrundlauf: Zielzustellung oder Rückweg gesperrt.",
                        bewertung.Detail,
                        ausgang,
                        relaisHinweg,
                        zielEmpfang,
                        relaisRueckweg,
                        ursprungRx,
                        schritte);
                }

                // From here on the current order is the acknowledgement, and the return loop
                // starts from its frame.
                aktuellerAuftrag = bewertung.Auftrag;
                // The target's ACK transmission is labelled as a return step, matching the
                // three-station run and the later filters.
                schritte.Add(ErzeugeSchritt(
                    schritte.Count + 1,
                    empfangsstation,
                    "Rückweg",
                    "FB2-MESH-ACK",
                    aktuellerAuftrag,
                    bewertung.Status,
                    bewertung.Detail));
            }
        }

        // Return loop from the station just before the target down to the origin. For four
        // stations that is indices 2, 1 and 0.
        for (int empfangsHop = kette.Length - 2; empfangsHop >= 0; empfangsHop--)
        {
            string empfangsstation = kette[empfangsHop];
            // Return relays are proven toward the station nearer the origin. The origin, at index
            // 0, gets an empty proof list, as in the three-station run.
            Fb2Feldnachweis[] rueckwegNachweise = empfangsHop == 0
                ? []
                : [
                    ErzeugePraxisNachweis(
                        jetzt,
                        empfangsstation,
                        kette[empfangsHop - 1],
                        NaechsteSequenz(ref sequenznummer))
                ];

            Fb2MeshEmpfangsBewertung bewertung = Empfange(
                empfangsstation,
                aktuellerAuftrag.Rahmen,
                links,
                messungen,
                rueckwegNachweise,
                betriebsprofil,
                jetzt,
                neueSequenznummer: NaechsteSequenz(ref sequenznummer));

            if (empfangsHop > 0)
            {
                // Overwritten on every return hop, so the slot ends up with the relay closest to
                // the origin, or with the relay that failed.
                relaisRueckweg = bewertung;
                if (!bewertung.WeiterleitungsauftragBereit || bewertung.Auftrag is null)
                {
                    return ErzeugeErgebnis(
                        false,
                        "FB2-Mesh-6-Hop-Praxisrundlauf: Rückweg gesperrt.",
                        bewertung.Detail,
                        ausgang,
                        relaisHinweg,
                        zielEmpfang,
                        relaisRueckweg,
                        ursprungRx,
                        schritte);
                }

                // The next return station receives this relay's forwarded ACK frame.
                aktuellerAuftrag = bewertung.Auftrag;
                schritte.Add(ErzeugeSchritt(
                    schritte.Count + 1,
                    empfangsstation,
                    "Rückweg",
                    "FB2-MESH-ACK",
                    aktuellerAuftrag,
                    bewertung.Status,
                    bewertung.Detail));
            }
            else
            {
                ursprungRx = bewertung;
                // The origin has no order, so its receive step reuses the last relay's mode and
                // frame text and names itself as next hop.
                schritte.Add(new Fb2MeshPraxisSchritt(
                    schritte.Count + 1,
                    empfangsstation,
                    "Rückweg",
                    "FB2-MESH-ACK-RX",
                    empfangsstation,
                    aktuellerAuftrag.Modus,
                    aktuellerAuftrag.Rahmen.RahmenText,
                    bewertung.Status,
                    bewertung.Detail));
            }
        }

        // Besides the origin's ACK checks, the step count must be 2·(n−1)+1, which is 13 for seven
        // stations and 7 for four.
        bool vollstaendig = ursprungRx is not null
            && ursprungRx.Zugestellt
            && ursprungRx.WarteschlangenEintrag is null
            && ursprungRx.Weiterleitung?.NutzlastArt == MeshNutzlastArt.Zustellbestaetigung
            && schritte.Count == (kette.Length - 1) * 2 + 1;
        bool bestanden = vollstaendig;
        string hinweg = string.Join(" -> ", kette);
        // The return text lists the same chain in reverse, ending at the origin.
        string rueckweg = string.Join(" -> ", kette.Reverse());
        string status = bestanden
            ? "FB2-Mesh-6-Hop-Praxisrundlauf bestanden."
            : "FB2-Mesh-6-Hop-Praxisrundlauf unvollständig.";
        // The fallback text is used only when no origin evaluation exists. Otherwise a failed
        // detail comes from the origin's receive result.
        string detail = bestanden
            ? $"{hinweg} und Rückweg {rueckweg} wurden mit "
              + $"{kette.Length - 1} Hop(s) je Richtung als FB2-Mesh-Rahmen verarbeitet."
            : ursprungRx?.Detail
              ?? "Der 6-Hop-Rundlauf wurde vor dem Ursprung abgebrochen.";

        return ErzeugeErgebnis(
            bestanden,
            status,
            detail,
            ausgang,
            relaisHinweg,
            zielEmpfang,
            relaisRueckweg,
            ursprungRx,
            schritte);
    }

    /// <summary>
    /// Every gate is set to ready and PTT and transmitter as idle, so between calls only the
    /// station, frame, proofs and new sequence number change the outcome.
    /// </summary>
    private static Fb2MeshEmpfangsBewertung Empfange(
        string station,
        Fb2Rahmen rahmen,
        IEnumerable<MeshLink> links,
        IEnumerable<Fb2LinkModusMessung> messungen,
        IEnumerable<Fb2Feldnachweis> feldnachweise,
        Fb2Betriebsprofil betriebsprofil,
        DateTimeOffset jetzt,
        ushort neueSequenznummer)
    {
        return Fb2MeshAutomatik.VerarbeiteEmpfang(new Fb2MeshEmpfangsLage(
            station,
            rahmen,
            links,
            messungen,
            feldnachweise,
            betriebsprofil,
            BedienfreigabeAktiv: true,
            KanalFreiPruefungAktiv: true,
            Fb1HorchfensterAktiv: true,
            SendesicherheitOk: true,
            PttAktiv: false,
            SendemotorLaeuft: false,
            Jetzt: jetzt,
            NeueSequenznummer: neueSequenznummer));
    }

    private static Fb2MeshPraxisSchritt ErzeugeSchritt(
        int nummer,
        string station,
        string richtung,
        string typ,
        Fb2MeshAuftrag auftrag,
        string status,
        string detail)
    {
        // Next hop, mode and frame text come from the order, so a step shows what the station
        // actually addressed and sent.
        return new Fb2MeshPraxisSchritt(
            nummer,
            station,
            richtung,
            typ,
            auftrag.NaechsterHop,
            auftrag.Modus,
            auftrag.Rahmen.RahmenText,
            status,
            detail);
    }

    private static bool IstKettenSchritt(
        Fb2MeshPraxisSchritt schritt,
        string station,
        string naechsterHop)
    {
        // Both call signs are compared case-insensitively, in line with the distinct-station check
        // in normalization.
        return schritt.Station.Equals(station, StringComparison.OrdinalIgnoreCase)
               && schritt.NaechsterHop.Equals(naechsterHop, StringComparison.OrdinalIgnoreCase);
    }

    private static Fb2MeshVierStationenPunkt VierPunkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
    {
        // A passed point always gets "Keine Aktion nötig." as its next action, whatever text was
        // supplied.
        return new Fb2MeshVierStationenPunkt(
            nummer,
            bereich,
            ok ? "OK" : "Sperre",
            nachweis,
            ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    private static Fb2MeshProduktivKettePunkt ProduktivKettePunkt(
        string nummer,
        string bereich,
        bool ok,
        string nachweis,
        string naechsteAktion)
    {
        // Same mapping as VierPunkt, but it produces the productive-chain point type.
        return new Fb2MeshProduktivKettePunkt(
            nummer,
            bereich,
            ok ? "OK" : "Sperre",
            nachweis,
            ok ? "Keine Aktion nötig." : naechsteAktion);
    }

    /// <summary>
    /// Blank entries are dropped and the rest are trimmed and upper-cased. For example, [" do9qrt/p
    /// ", "", "DL1ABC"] becomes ["DO9QRT/P", "DL1ABC"].
    /// </summary>
    private static string[] NormalisiereStationenkette(IReadOnlyList<string> stationen)
    {
        ArgumentNullException.ThrowIfNull(stationen);

        string[] kette = stationen
            .Where(station => !string.IsNullOrWhiteSpace(station))
            .Select(station => station.Trim().ToUpperInvariant())
            .ToArray();

        // The count is taken after blanks are removed, so two entries with one blank fail here.
        if (kette.Length < 2)
        {
            throw new ArgumentException(
                "Für einen FB2-Mesh-Praxisrundlauf werden mindestens zwei Stationen benötigt.",
                nameof(stationen));
        }

        // Duplicates are detected after normalization. ["dl1abc", "DL1ABC "] throws even though
        // the raw strings differ.
        if (kette.Distinct(StringComparer.OrdinalIgnoreCase).Count() != kette.Length)
        {
            throw new ArgumentException(
                "Die FB2-Mesh-Praxisstationen müssen eindeutig sein.",
                nameof(stationen));
        }

        return kette;
    }

    private static ushort NaechsteSequenz(ref ushort sequenznummer)
    {
        // Returns the value before incrementing, so the first call yields the start value itself.
        ushort aktuell = sequenznummer;
        // unchecked makes 0xFFFF wrap to 0 instead of throwing in a checked build context.
        sequenznummer = unchecked((ushort)(sequenznummer + 1));
        return aktuell;
    }

    private static Fb2MeshPraxisRundlaufErgebnis ErzeugeErgebnis(
        bool bestanden,
        string status,
        string detail,
        Fb2MeshAutomatikBewertung ausgang,
        Fb2MeshEmpfangsBewertung? relaisHinweg,
        Fb2MeshEmpfangsBewertung? zielEmpfang,
        Fb2MeshEmpfangsBewertung? relaisRueckweg,
        Fb2MeshEmpfangsBewertung? ursprungEmpfang,
        IReadOnlyList<Fb2MeshPraxisSchritt> schritte)
    {
        // ToArray gives the result its own array of steps, independent of the list the run builds.
        return new Fb2MeshPraxisRundlaufErgebnis(
            bestanden,
            status,
            detail,
            ausgang,
            relaisHinweg,
            zielEmpfang,
            relaisRueckweg,
            ursprungEmpfang,
            schritte.ToArray());
    }
}
