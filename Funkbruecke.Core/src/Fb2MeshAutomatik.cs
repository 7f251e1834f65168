/*
 * Decides, for a station in the FB2 mesh, whether an outgoing message, a received frame or a reply
 * to one can become a queued transmission order, and builds that order. Outgoing messages enter
 * through BereiteAusgangsauftrag. Received frames enter through VerarbeiteEmpfang, which checks
 * frame type, mesh decoding, addressing and duplicates, then delivers locally, forwards, or
 * answers with a delivery confirmation, pong or error payload. Outgoing, forwarded, confirmation,
 * pong and error orders all pass through BereiteAuftrag, which plans route and mode, runs the
 * field-evidence and release checks and, only when these pass, wraps the payload into an FB2
 * packet frame with an airtime estimate and a queue entry. Direct hop acknowledgements are built
 * separately, without route planning. The class holds no state; callsigns are normalized and
 * compared case-insensitively, and hop counts are clamped to StandardRestHops.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2MeshAutomatik
{
    /// <summary>
    /// Default hop budget for new and reply orders, and the upper bound to which every hop count
    /// and route-length limit in this class is clamped.
    /// </summary>
    public const int StandardRestHops = 6;

    /// <summary>
    /// Nine transfer modes from ZweiFskRobust up to OfdmSchnell, in the order listed.
    /// </summary>
    public static readonly IReadOnlyList<Fb2UebertragungsModus> AutomatikModi =
    [
        Fb2UebertragungsModus.ZweiFskRobust,
        Fb2UebertragungsModus.VierFsk,
        Fb2UebertragungsModus.AchtFsk,
        Fb2UebertragungsModus.SechzehnMfsk,
        Fb2UebertragungsModus.ZweiunddreissigMfsk,
        Fb2UebertragungsModus.VierundsechzigMfsk,
        Fb2UebertragungsModus.OfdmRobust,
        Fb2UebertragungsModus.OfdmNormal,
        Fb2UebertragungsModus.OfdmSchnell
    ];

    /// <summary>
    /// Passed as the upper mode bound to both Fb2MeshModusPlaner calls in this class.
    /// </summary>
    public static Fb2UebertragungsModus MaximalerAutomatikModus => Fb2UebertragungsModus.OfdmSchnell;

    /// <summary>
    /// Builds an order for a message that starts at this station. The path holds only the own
    /// callsign, the packet id is empty and the creation time is zero. The result comes straight
    /// from BereiteAuftrag, so a blocked release or a missing route yields a Gesperrt evaluation
    /// rather than an exception.
    /// </summary>
    public static Fb2MeshAutomatikBewertung BereiteAusgangsauftrag(Fb2MeshAutomatikLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage, nameof(lage));
        // A non-positive hop count means the default; any other value is clamped to 1..6. For
        // example, 0 gives 6, -2 gives 6, 3 stays 3 and 9 gives 6. The same value is passed both
        // as the payload's RestHops and as the route-length limit.
        var restHops = lage.RestHops <= 0 ? StandardRestHops : Math.Clamp(lage.RestHops, 1, StandardRestHops);

        return BereiteAuftrag(
            lage.EigeneStation,
            lage.EigeneStation,
            lage.EndzielRufzeichen,
            lage.Nutzlast,
            lage.NutzlastArt,
            new[] { NormalisiereRufzeichen(lage.EigeneStation) },
            string.Empty,
            0,
            restHops,
            lage.Links,
            lage.Messungen,
            lage.Feldnachweise,
            lage.Betriebsprofil,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft,
            lage.Jetzt,
            lage.Sequenznummer,
            restHops);
    }

    /// <summary>
    /// Evaluates a received FB2 frame in a fixed order: frame type, mesh decoding, addressing to
    /// this station or ALLE, the duplicate flag, then arrival at the end target versus forwarding.
    /// The early exits return before any reply is built. A frame for another next hop or a known
    /// duplicate therefore never produces a hop ACK, delivery confirmation or error reply.
    /// </summary>
    public static Fb2MeshEmpfangsBewertung VerarbeiteEmpfang(Fb2MeshEmpfangsLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage, nameof(lage));
        // Rahmen is dereferenced for its type, payload and header below, so a missing frame fails
        // here with an ArgumentNullException.
        ArgumentNullException.ThrowIfNull(lage.Rahmen, nameof(lage.Rahmen));

        // Control frames carry no mesh payload, so KeinMeshPaket points the caller to the normal
        // direct FB2 path.
        if (lage.Rahmen.Kopf.Art != Fb2RahmenArt.Paket)
        {
            return KeinMeshPaket("FB2-Mesh-RX: Steuerrahmen.", "Nur FB2-Pakete können Mesh-Nutzdaten tragen.");
        }

        // The payload bytes are read as UTF-8 text and handed to the mesh codec. A failed decode
        // and a null result both count as "not a mesh packet", and the codec's detail text is
        // appended to the message.
        if (!MeshWeiterleitungCodec.VersucheDekodieren(System.Text.Encoding.UTF8.GetString(lage.Rahmen.Nutzdaten), out var weiterleitung, out var decodeDetail) ||
            weiterleitung is null)
        {
            return KeinMeshPaket("FB2-Mesh-RX: kein Mesh-Paket.", "Nutzdaten sind kein Mesh-Weiterleitungsrahmen: " + decodeDetail);
        }

        // Both sides are normalized (trimmed, upper case, blank becomes UNBEKANNT) before the
        // comparison, so "a1 " and "A1" match.
        var eigeneStation = NormalisiereRufzeichen(lage.EigeneStation);
        var empfaenger = NormalisiereRufzeichen(lage.Rahmen.Kopf.Empfaenger);
        // The header receiver is the next hop, not the end target. A frame for another next hop is
        // only observed. Unlike the earlier exits, this one still returns the decoded payload so
        // it can be logged.
        if (!empfaenger.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase) &&
            !empfaenger.Equals("ALLE", StringComparison.OrdinalIgnoreCase))
        {
            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.KeinMeshPaket,
                false,
                false,
                weiterleitung,
                null,
                null,
                null,
                "FB2-Mesh-RX: nicht nächster Hop.",
                $"Rahmen ist an {lage.Rahmen.Kopf.Empfaenger} adressiert; {eigeneStation} verarbeitet ihn nur als Beobachtung.",
                "Rahmen protokollieren, aber nicht zustellen, beantworten oder weiterleiten.");
        }

        // This method only reads the DuplikatBekannt flag it is given. Because the check comes
        // before the hop-ACK step, a repeated frame is not acknowledged again.
        if (lage.DuplikatBekannt)
        {
            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.Gesperrt,
                false,
                false,
                weiterleitung,
                null,
                null,
                null,
                "FB2-Mesh-RX: Duplikat gesperrt.",
                $"Paket {weiterleitung.PaketId} wurde bereits verarbeitet.",
                "Duplikat protokollieren und nicht erneut beantworten oder weiterleiten.");
        }

        var endziel = NormalisiereRufzeichen(weiterleitung.EndzielRufzeichen);
        // A short hop ACK goes back to the frame's sender only for ordinary payloads. Control
        // payloads (hop ACK, delivery confirmation, error, ping, pong) get none, so
        // acknowledgements do not acknowledge each other. The result is also null when the station
        // is not cleared to send.
        var elementarerHopBestaetigung = IstSteuerNutzlast(weiterleitung)
            ? null
            : BereiteDirekteHopBestaetigung(lage, weiterleitung, eigeneStation, NormalisiereRufzeichen(lage.Rahmen.Kopf.Absender));
        // Arrival at the end target is decided before the hop-limit, expiry and loop checks. A
        // packet that reaches its destination is therefore handled there even with zero RestHops
        // left.
        if (endziel.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase))
        {
            // Ping is tested before the general control-payload branch below. Without this order
            // it would be treated as a returning control message and no pong would be prepared.
            if (weiterleitung.NutzlastArt.Equals("Ping", StringComparison.OrdinalIgnoreCase))
            {
                var pongAntwort = BereitePingAntwort(lage, weiterleitung, eigeneStation, ErgaenzePfad(weiterleitung.Pfad, eigeneStation));
                // If the pong cannot be queued, the ping still counts as arrived (second flag
                // true). The decision is Gesperrt and the pong's own next action is passed
                // through.
                if (!pongAntwort.AuftragBereit)
                {
                    return new Fb2MeshEmpfangsBewertung(
                        Fb2MeshEmpfangsEntscheid.Gesperrt,
                        true,
                        false,
                        weiterleitung,
                        null,
                        null,
                        null,
                        "FB2-Mesh-PING angekommen, PONG offen.",
                        $"PING von {weiterleitung.UrsprungRufzeichen} ist bei {eigeneStation} angekommen; PONG konnte noch nicht eingereiht werden. {pongAntwort.Detail}",
                        pongAntwort.NaechsteAktion);
                }

                // The pong order comes from BereiteAuftrag with queue type FB2-MESH and is
                // relabelled FB2-MESH-PONG, with a status naming the ping's packet id. No hop ACK
                // is attached, since ping is a control payload.
                return new Fb2MeshEmpfangsBewertung(
                    Fb2MeshEmpfangsEntscheid.Zugestellt,
                    true,
                    true,
                    weiterleitung,
                    null,
                    pongAntwort.Auftrag,
                    pongAntwort.WarteschlangenEintrag is null ? null : pongAntwort.WarteschlangenEintrag with
                    {
                        Typ = "FB2-MESH-PONG",
                        Status = $"PONG für Mesh-PING {weiterleitung.PaketId} bereit."
                    },
                    "FB2-Mesh-PING angekommen, PONG bereit.",
                    $"PING von {weiterleitung.UrsprungRufzeichen} ist bei {eigeneStation} angekommen; PONG läuft via {pongAntwort.Auftrag?.NaechsterHop}. {pongAntwort.Detail}",
                    "PONG über die Warteschlange zurück zum Ursprung senden.");
            }

            // Delivery confirmations, errors, hop ACKs and pongs that reach their target are
            // consumed locally with no reply of any kind.
            if (IstSteuerNutzlast(weiterleitung))
            {
                return new Fb2MeshEmpfangsBewertung(
                    Fb2MeshEmpfangsEntscheid.Zugestellt,
                    true,
                    false,
                    weiterleitung,
                    null,
                    null,
                    null,
                    "FB2-Mesh-RX: Rückmeldung angekommen.",
                    $"Mesh-Steuernutzlast {weiterleitung.NutzlastArt} für {eigeneStation} ist angekommen; es wird keine ACK-auf-ACK-Kette erzeugt.",
                    "Rückmeldung lokal auswerten und offenen Mesh-Auftrag abschließen.");
            }

            // An ordinary payload at its target is answered with an end-to-end delivery
            // confirmation routed back to UrsprungRufzeichen. The confirmation records the path
            // including this station.
            var bestätigung = BereiteZustellbestaetigung(lage, weiterleitung, eigeneStation, ErgaenzePfad(weiterleitung.Pfad, eigeneStation));
            // Even when the confirmation is blocked, the separately prepared hop ACK is still
            // returned so the previous hop can be acknowledged.
            if (!bestätigung.AuftragBereit)
            {
                return new Fb2MeshEmpfangsBewertung(
                    Fb2MeshEmpfangsEntscheid.Gesperrt,
                    true,
                    false,
                    weiterleitung,
                    null,
                    null,
                    null,
                    "FB2-Mesh-RX: Ziel erreicht, Rückweg offen.",
                    $"Mesh-Paket {weiterleitung.PaketId} von {weiterleitung.UrsprungRufzeichen} ist bei {eigeneStation} angekommen; Zustellbestätigung konnte noch nicht eingereiht werden. {bestätigung.Detail}",
                    bestätigung.NaechsteAktion,
                    elementarerHopBestaetigung?.Auftrag,
                    elementarerHopBestaetigung?.WarteschlangenEintrag);
            }

            // A successful delivery carries two orders. One is the confirmation, relabelled
            // FB2-MESH-ACK, toward the origin. The other is the hop ACK (FB2-MESH-HOP-ACK) toward
            // the previous hop, if one was prepared.
            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.Zugestellt,
                true,
                true,
                weiterleitung,
                null,
                bestätigung.Auftrag,
                bestätigung.WarteschlangenEintrag is null ? null : bestätigung.WarteschlangenEintrag with
                {
                    Typ = "FB2-MESH-ACK",
                    Status = $"Zustellbestätigung für Mesh-Paket {weiterleitung.PaketId} bereit."
                },
                "FB2-Mesh-RX: Ziel erreicht, Rückweg bereit.",
                $"Mesh-Paket {weiterleitung.PaketId} von {weiterleitung.UrsprungRufzeichen} ist bei {eigeneStation} angekommen; Zustellbestätigung läuft via {bestätigung.Auftrag?.NaechsterHop}. {bestätigung.Detail}",
                "Nutzdaten lokal zustellen, Hop-Empfang kurz bestätigen und Mesh-Zustellbestätigung über die Warteschlange zurück zum Ursprung senden.",
                elementarerHopBestaetigung?.Auftrag,
                elementarerHopBestaetigung?.WarteschlangenEintrag);
        }

        // From here on the packet has to be forwarded. A packet with no hop budget left, or one
        // the codec judges expired against Jetzt, is refused, and the origin is sent error code
        // TTL_ODER_HOP_LIMIT.
        if (weiterleitung.RestHops <= 0 || MeshWeiterleitungCodec.IstAbgelaufen(weiterleitung, lage.Jetzt))
        {
            var fehlerAntwort = BereiteFehlerantwort(
                lage,
                weiterleitung,
                eigeneStation,
                "TTL_ODER_HOP_LIMIT",
                $"Paket {weiterleitung.PaketId} ist abgelaufen oder hat kein Hop-Limit mehr.",
                ErgaenzePfad(weiterleitung.Pfad, eigeneStation));
            // An error reply that could be queued is wrapped by ErzeugeFehlerEmpfangsbewertung.
            // Otherwise only the blocked status is returned and no order is produced.
            if (fehlerAntwort.AuftragBereit)
            {
                return ErzeugeFehlerEmpfangsbewertung(weiterleitung, fehlerAntwort, "FB2-Mesh-RX: Fehlerantwort bereit.", $"Paket {weiterleitung.PaketId} ist abgelaufen oder hat kein Hop-Limit mehr. Fehlerantwort läuft via {fehlerAntwort.Auftrag?.NaechsterHop}.", "Original verwerfen und FB2-Mesh-Fehlerantwort über die Warteschlange zurück zum Ursprung senden.");
            }

            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.Gesperrt,
                false,
                false,
                weiterleitung,
                null,
                null,
                null,
                "FB2-Mesh-RX: Weiterleitung gesperrt.",
                $"Paket {weiterleitung.PaketId} ist abgelaufen oder hat kein Hop-Limit mehr. {fehlerAntwort.Detail}",
                "Fehlerstatus protokollieren; Fehlerantwort erneut versuchen, sobald der Rückweg freigegeben ist.");
        }

        // If this station already appears in the received path, sending the packet on again would
        // circle, so the frame is dropped with error code SCHLEIFE.
        if (weiterleitung.Pfad.Any(rufzeichen => NormalisiereRufzeichen(rufzeichen).Equals(eigeneStation, StringComparison.OrdinalIgnoreCase)))
        {
            var fehlerAntwort = BereiteFehlerantwort(lage, weiterleitung, eigeneStation, "SCHLEIFE", $"Paket {weiterleitung.PaketId} enthält {eigeneStation} bereits im Pfad.", ErgaenzePfad(weiterleitung.Pfad, eigeneStation));
            if (fehlerAntwort.AuftragBereit)
            {
                return ErzeugeFehlerEmpfangsbewertung(weiterleitung, fehlerAntwort, "FB2-Mesh-RX: Schleife gestoppt, Fehlerantwort bereit.", $"Paket {weiterleitung.PaketId} enthält {eigeneStation} bereits im Pfad. Fehlerantwort läuft via {fehlerAntwort.Auftrag?.NaechsterHop}.", "Rahmen verwerfen und FB2-Mesh-Fehlerantwort zurück zum Ursprung senden.");
            }

            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.Gesperrt,
                false,
                false,
                weiterleitung,
                null,
                null,
                null,
                "FB2-Mesh-RX: Schleife gesperrt.",
                $"Paket {weiterleitung.PaketId} enthält {eigeneStation} bereits im Pfad. {fehlerAntwort.Detail}",
                "Rahmen verwerfen; Fehlerantwort erneut versuchen, sobald der Rückweg freigegeben ist.");
        }

        // The forwarded payload keeps origin, end target, packet id and creation time, appends
        // this station to the path and spends one hop. A received RestHops of 3 becomes 2 in the
        // payload, while the route search may still use up to 3 hops (the last argument, clamped
        // to 1..6). A fresh sequence number is used for the outgoing frame.
        var neuerPfad = ErgaenzePfad(weiterleitung.Pfad, eigeneStation);
        var auftrag = BereiteAuftrag(
            eigeneStation,
            weiterleitung.UrsprungRufzeichen,
            weiterleitung.EndzielRufzeichen,
            weiterleitung.Nutzlast,
            weiterleitung.NutzlastArt,
            neuerPfad,
            weiterleitung.PaketId,
            weiterleitung.ErzeugtUnix,
            weiterleitung.RestHops - 1,
            lage.Links,
            lage.Messungen,
            lage.Feldnachweise,
            lage.Betriebsprofil,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft,
            lage.Jetzt,
            lage.NeueSequenznummer,
            weiterleitung.RestHops);

        // Only a missing route triggers an error reply to the origin. Any other blockade falls
        // through to the final return as Gesperrt, without an error reply.
        if (!auftrag.AuftragBereit && auftrag.Freigabe.Blockade == Fb2MeshFreigabeBlockade.RouteFehlt)
        {
            var fehlerAntwort = BereiteFehlerantwort(lage, weiterleitung, eigeneStation, "KEINE_ROUTE", $"Keine Route von {eigeneStation} nach {endziel}.", neuerPfad);
            if (fehlerAntwort.AuftragBereit)
            {
                return ErzeugeFehlerEmpfangsbewertung(weiterleitung, fehlerAntwort, "FB2-Mesh-RX: keine Route, Fehlerantwort bereit.", auftrag.Detail + $" Fehlerantwort läuft via {fehlerAntwort.Auftrag?.NaechsterHop}.", "Original nicht weiterleiten und FB2-Mesh-Fehlerantwort zurück zum Ursprung senden.");
            }

            return new Fb2MeshEmpfangsBewertung(
                Fb2MeshEmpfangsEntscheid.Gesperrt,
                false,
                false,
                weiterleitung,
                null,
                null,
                null,
                "FB2-Mesh-RX: keine Route, Fehlerantwort offen.",
                auftrag.Detail + " Rückweg-Fehlerantwort konnte noch nicht eingereiht werden. " + fehlerAntwort.Detail,
                "Nachbar-Baken und Rückweg-Freigabe prüfen.");
        }

        // The final result mirrors BereiteAuftrag: WeiterleitungBereit when the forward order was
        // prepared, otherwise Gesperrt with the release check's status. The hop ACK is attached in
        // both cases.
        return new Fb2MeshEmpfangsBewertung(
            auftrag.AuftragBereit ? Fb2MeshEmpfangsEntscheid.WeiterleitungBereit : Fb2MeshEmpfangsEntscheid.Gesperrt,
            false,
            auftrag.AuftragBereit,
            weiterleitung,
            null,
            auftrag.Auftrag,
            auftrag.WarteschlangenEintrag,
            auftrag.AuftragBereit ? "FB2-Mesh-RX: Weiterleitung vorbereitet." : auftrag.Freigabe.Status,
            auftrag.Detail,
            auftrag.NaechsteAktion,
            elementarerHopBestaetigung?.Auftrag,
            elementarerHopBestaetigung?.WarteschlangenEintrag);
    }

    /// <summary>
    /// Shared builder for every planned order. It sanitizes its inputs, removes already visited
    /// stations from the candidate links and plans the primary mode and route. It then runs the
    /// field-evidence and release checks on a preliminary decision. Only if all of these pass does
    /// it encode the mesh payload into an FB2 packet frame and a queue entry. maximaleRoutenHops
    /// defaults to the sanitized hop count, but is at least 1.
    /// </summary>
    private static Fb2MeshAutomatikBewertung BereiteAuftrag(
        string eigeneStation,
        string ursprungRufzeichen,
        string endzielRufzeichen,
        string nutzlast,
        string nutzlastArt,
        IReadOnlyList<string> pfad,
        string paketId,
        long erzeugtUnix,
        int restHops,
        IEnumerable<MeshLink> links,
        IEnumerable<Fb2LinkModusMessung> messungen,
        IEnumerable<Fb2Feldnachweis> feldnachweise,
        Fb2Betriebsprofil betriebsprofil,
        bool bedienfreigabeAktiv,
        bool kanalFreiPruefungAktiv,
        bool fb1HorchfensterAktiv,
        bool sendesicherheitOk,
        bool pttAktiv,
        bool sendemotorLaeuft,
        DateTimeOffset jetzt,
        ushort sequenznummer,
        int? maximaleRoutenHops = null)
    {
        // Null link, measurement and evidence sequences are replaced by empty arrays before the
        // planner and the checks use them.
        links ??= Array.Empty<MeshLink>();
        messungen ??= Array.Empty<Fb2LinkModusMessung>();
        feldnachweise ??= Array.Empty<Fb2Feldnachweis>();
        // For example, restHops -1 gives 0 and 8 gives 6. With no explicit limit the route length
        // is max(1, that value), so zero rest hops still allows a one-hop route. An explicit limit
        // of 9 becomes 6.
        var sanitizedRestHops = Math.Clamp(restHops, 0, StandardRestHops);
        var maxRoutenHops = Math.Clamp(maximaleRoutenHops ?? Math.Max(1, sanitizedRestHops), 1, StandardRestHops);

        var eigeneStationNormalisiert = NormalisiereRufzeichen(eigeneStation);
        var endzielNormalisiert = NormalisiereRufzeichen(endzielRufzeichen);
        // Every station already on the path counts as visited, except this station itself.
        var besuchteStationen = pfad
            .Select(NormalisiereRufzeichen)
            .Where(rufzeichen => !rufzeichen.Equals(eigeneStationNormalisiert, StringComparison.OrdinalIgnoreCase))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Links that lead to a visited station are dropped, so the route does not turn back along
        // the path. Links to the end target are kept even if the target already appears in the
        // path.
        var mesh2Links = links
            .Where(link =>
            {
                var ziel = NormalisiereRufzeichen(link.NachRufzeichen);
                return !besuchteStationen.Contains(ziel) || ziel.Equals(endzielNormalisiert, StringComparison.OrdinalIgnoreCase);
            })
            .ToArray();

        // Plans a primary hop toward the end target over the filtered links, limited to
        // maxRoutenHops and capped at MaximalerAutomatikModus. Only the primary recommendation is
        // used below.
        var plan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(
            eigeneStation,
            endzielRufzeichen,
            mesh2Links,
            messungen,
            jetzt,
            maxRoutenHops,
            null,
            betriebsprofil,
            MaximalerAutomatikModus);
        // With no primary plan the mode falls back to ZweiFskRobust, but only so the probe frame
        // can still be encoded. Such a plan is then blocked at the check further down.
        var modus = plan.Primaer?.Modus ?? Fb2UebertragungsModus.ZweiFskRobust;
        var mesh2Route = plan.Primaer?.Route;

        // The probe frame is addressed from the origin to the end target and carries the raw
        // payload, not the mesh wrapper. It only feeds the preliminary forwarding decision and is
        // not queued.
        var probeRahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            modus,
            sequenznummer,
            ursprungRufzeichen,
            endzielRufzeichen,
            System.Text.Encoding.UTF8.GetBytes(nutzlast ?? string.Empty));

        // The preliminary decision feeds the field-evidence check. Whether evidence is present
        // then becomes one input to the release check, together with the operator and transmitter
        // flags.
        var mesh2Vorentscheidung = ErzeugeVorentscheidungFuerAuftrag(eigeneStation, ursprungRufzeichen, endzielRufzeichen, mesh2Route, probeRahmen, maxRoutenHops);
        var feldnachweisKopplung = Fb2MeshFeldnachweisPruefung.Bewerte(feldnachweise, eigeneStation, mesh2Vorentscheidung);
        var freigabe = Fb2MeshFreigabePruefung.Bewerte(new Fb2MeshFreigabeLage(
            mesh2Vorentscheidung,
            feldnachweisKopplung.FeldnachweisVorhanden,
            bedienfreigabeAktiv,
            kanalFreiPruefungAktiv,
            fb1HorchfensterAktiv,
            sendesicherheitOk,
            pttAktiv,
            sendemotorLaeuft));

        // The order is blocked when the release forbids the outbox or no primary route exists. The
        // detail joins the planner message, the evidence detail and the release detail.
        if (!freigabe.DarfInAusgangskorb || plan.Primaer is null || mesh2Route is null)
        {
            return new Fb2MeshAutomatikBewertung(
                Fb2MeshAutomatikEntscheid.Gesperrt,
                false,
                plan,
                feldnachweisKopplung,
                freigabe,
                null,
                null,
                freigabe.Status,
                $"{plan.Meldung} {feldnachweisKopplung.Detail} {freigabe.Detail}",
                freigabe.NaechsteAktion);
        }

        // Builds the payload that goes on air. A blank NutzlastArt becomes "Text" and a null
        // payload becomes empty, and the codec normalizes the record against Jetzt. The order
        // below takes its packet id, path and RestHops from this normalized record.
        var mesh2Weiterleitung = MeshWeiterleitungCodec.Normalisiere(new MeshWeiterleitungNutzlast(
            endzielRufzeichen,
            ursprungRufzeichen,
            pfad,
            sanitizedRestHops,
            nutzlast ?? string.Empty,
            paketId,
            erzeugtUnix,
            1800,
            string.IsNullOrWhiteSpace(nutzlastArt) ? "Text" : nutzlastArt), jetzt);

        var rahmenText = MeshWeiterleitungCodec.Kodiere(mesh2Weiterleitung);

        // Unlike the probe frame, the real frame is sent from this station to the planned next
        // hop, in the planned primary mode, with the encoded mesh text as its UTF-8 payload.
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            plan.Primaer.Modus,
            sequenznummer,
            eigeneStation,
            plan.Primaer.NaechsterHop,
            System.Text.Encoding.UTF8.GetBytes(rahmenText));

        // Airtime is estimated from the encoded mesh text in the primary mode, and the result is
        // shown in seconds in the order's detail.
        var airtime = Fb2AirtimeSchaetzer.SchaetzeText(rahmenText, plan.Primaer.Modus, 24, 96);
        var feldnachweisReferenz = ErzeugeFeldnachweisReferenz(feldnachweisKopplung.Nachweis);
        // Origin and end target are stored as normalized callsigns. The status names the next hop;
        // the detail adds the packet id, the remaining hops and the airtime with one decimal.
        var auftrag = new Fb2MeshAuftrag(
            mesh2Weiterleitung.PaketId,
            NormalisiereRufzeichen(ursprungRufzeichen),
            NormalisiereRufzeichen(endzielRufzeichen),
            plan.Primaer.NaechsterHop,
            mesh2Weiterleitung.Pfad,
            mesh2Weiterleitung.RestHops,
            mesh2Weiterleitung.NutzlastArt,
            mesh2Weiterleitung.Nutzlast,
            plan.Primaer.Modus,
            plan.Primaer.ModusName,
            sequenznummer,
            mesh2Weiterleitung,
            rahmen,
            airtime,
            $"FB2-Mesh-Auftrag bereit: {endzielRufzeichen} via {plan.Primaer.NaechsterHop}.",
            $"{plan.Primaer.Meldung} Paket {mesh2Weiterleitung.PaketId}, {mesh2Weiterleitung.RestHops} Rest-Hop(s), geschätzt {airtime.Sekunden:0.0} s.");
        // Queue entries start with type FB2-MESH, and VerarbeiteEmpfang relabels them for pong,
        // confirmation and error replies. The evidence reference and station pairing come from the
        // coupled field evidence and are empty when there is none.
        var warteschlangenEintrag = new Fb2MeshWarteschlangenEintrag(
            "FB2-MESH",
            auftrag.NaechsterHop,
            auftrag.Status,
            rahmen.RahmenText,
            true,
            sequenznummer,
            feldnachweisReferenz.Nachweisreferenz,
            feldnachweisReferenz.Stationskopplung,
            feldnachweisKopplung.Status);

        return new Fb2MeshAutomatikBewertung(
            Fb2MeshAutomatikEntscheid.AuftragBereit,
            true,
            plan,
            feldnachweisKopplung,
            freigabe,
            auftrag,
            warteschlangenEintrag,
            auftrag.Status,
            auftrag.Detail,
            "FB2-Mesh-Auftrag in die Warteschlange einreihen und vor TX erneut Kanal/Horchfenster prüfen.");
    }

    /// <summary>
    /// Without evidence both parts are empty strings. With evidence the result is its id and a
    /// pairing such as "A1 ↔ B2" of the normalized own and opposite station.
    /// </summary>
    private static (string Nachweisreferenz, string Stationskopplung) ErzeugeFeldnachweisReferenz(Fb2Feldnachweis? nachweis)
    {
        if (nachweis is null)
        {
            return (string.Empty, string.Empty);
        }

        return (
            nachweis.NachweisId,
            NormalisiereRufzeichen(nachweis.EigeneStation) + " ↔ " + NormalisiereRufzeichen(nachweis.Gegenstation));
    }

    /// <summary>
    /// Confirmation sent by the end target. It records packet id, origin, end target, this station
    /// as confirmer, the current Unix seconds and the arrow-joined delivery path. It is routed back
    /// to the original origin as a new order from this station, with 6 rest hops and therefore a
    /// route limit of 6.
    /// </summary>
    private static Fb2MeshAutomatikBewertung BereiteZustellbestaetigung(
        Fb2MeshEmpfangsLage lage,
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        string eigeneStation,
        IReadOnlyList<string> zustellPfad)
    {
        var bestätigung = new MeshZustellbestaetigungNutzlast(
            empfangeneWeiterleitung.PaketId,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            empfangeneWeiterleitung.EndzielRufzeichen,
            eigeneStation,
            lage.Jetzt.ToUnixTimeSeconds(),
            FormatierePfad(zustellPfad),
            "Ende-zu-Ende-Zustellung im FB2-Mesh bestätigt.");

        // Because the origin here equals this station, ErzeugeVorentscheidungFuerAuftrag takes its
        // own-order branch rather than the forwarding check.
        return BereiteAuftrag(
            eigeneStation,
            eigeneStation,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            MeshZustellbestaetigungCodec.Kodiere(bestätigung),
            "Zustellbestaetigung",
            new[] { eigeneStation },
            string.Empty,
            0,
            StandardRestHops,
            lage.Links,
            lage.Messungen,
            lage.Feldnachweise,
            lage.Betriebsprofil,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft,
            lage.Jetzt,
            lage.NeueSequenznummer);
    }

    /// <summary>
    /// Answers a ping. An unreadable ping payload yields a blocked evaluation with no order.
    /// Otherwise the codec builds the pong from the ping, this station and Jetzt, and the pong is
    /// sent like a new order to the ping's origin with 6 rest hops.
    /// </summary>
    private static Fb2MeshAutomatikBewertung BereitePingAntwort(
        Fb2MeshEmpfangsLage lage,
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        string eigeneStation,
        IReadOnlyList<string> zustellPfad)
    {
        if (!MeshPingCodec.VersucheDekodieren(empfangeneWeiterleitung.Nutzlast, out var ping, out var decodeDetail) || ping is null)
        {
            return ErzeugeGesperrteFehlerantwort(lage, empfangeneWeiterleitung, "FB2-Mesh-PING verworfen.", "PING-Nutzlast ist nicht lesbar: " + decodeDetail, "PING nur im Monitor protokollieren.");
        }

        var pong = MeshPingCodec.ErzeugeAntwort(ping, eigeneStation, lage.Jetzt);
        return BereiteAuftrag(
            eigeneStation,
            eigeneStation,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            MeshPingCodec.Kodiere(pong),
            "Pong",
            new[] { eigeneStation },
            string.Empty,
            0,
            StandardRestHops,
            lage.Links,
            lage.Messungen,
            lage.Feldnachweise,
            lage.Betriebsprofil,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft,
            lage.Jetzt,
            lage.NeueSequenznummer);
    }

    /// <summary>
    /// Direct acknowledgement to the previous hop, built without route planning or a field-evidence
    /// check. It returns null unless the previous hop is distinct from this station and operator
    /// release, channel-free check, listening window and send safety are all active, with neither
    /// PTT nor the send engine running.
    /// </summary>
    private static Fb2MeshAutomatikBewertung? BereiteDirekteHopBestaetigung(
        Fb2MeshEmpfangsLage lage,
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        string eigeneStation,
        string vorherigerHop)
    {
        if (string.IsNullOrWhiteSpace(vorherigerHop) ||
            vorherigerHop.Equals(eigeneStation, StringComparison.OrdinalIgnoreCase) ||
            !lage.BedienfreigabeAktiv ||
            !lage.KanalFreiPruefungAktiv ||
            !lage.Fb1HorchfensterAktiv ||
            !lage.SendesicherheitOk ||
            lage.PttAktiv ||
            lage.SendemotorLaeuft)
        {
            return null;
        }

        // The hop-ACK payload names both ends of the hop (the previous hop and this station) and
        // the arrow-joined path including this station.
        var hopBestaetigung = new MeshHopBestaetigungNutzlast(
            empfangeneWeiterleitung.PaketId,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            empfangeneWeiterleitung.EndzielRufzeichen,
            vorherigerHop,
            eigeneStation,
            lage.Jetzt.ToUnixTimeSeconds(),
            FormatierePfad(ErgaenzePfad(empfangeneWeiterleitung.Pfad, eigeneStation)),
            "Hop-Empfang bestätigt.");

        // The ACK is wrapped as a mesh forwarding payload addressed straight to the previous hop,
        // with this station as origin and only path entry, and a single rest hop. It passes 300
        // where forwarded orders pass 1800.
        var bestätigung = new MeshWeiterleitungNutzlast(
            vorherigerHop,
            eigeneStation,
            new[] { eigeneStation },
            1,
            MeshHopBestaetigungCodec.Kodiere(hopBestaetigung),
            string.Empty,
            lage.Jetzt.ToUnixTimeSeconds(),
            300,
            "HopBestaetigung");
        bestätigung = MeshWeiterleitungCodec.Normalisiere(bestätigung, lage.Jetzt);

        var rahmenText = MeshWeiterleitungCodec.Kodiere(bestätigung);
        // The frame reuses the mode of the received frame rather than a planned one, and takes the
        // new sequence number.
        var rahmen = Fb2RahmenCodec.Kodiere(
            Fb2RahmenArt.Paket,
            lage.Rahmen.Kopf.Modus,
            lage.NeueSequenznummer,
            eigeneStation,
            vorherigerHop,
            System.Text.Encoding.UTF8.GetBytes(rahmenText));
        var airtime = Fb2AirtimeSchaetzer.SchaetzeText(rahmenText, lage.Rahmen.Kopf.Modus, 24, 96);
        var auftrag = new Fb2MeshAuftrag(
            bestätigung.PaketId,
            eigeneStation,
            vorherigerHop,
            vorherigerHop,
            bestätigung.Pfad,
            bestätigung.RestHops,
            bestätigung.NutzlastArt,
            bestätigung.Nutzlast,
            lage.Rahmen.Kopf.Modus,
            Fb2ModusKatalog.Hole(lage.Rahmen.Kopf.Modus).AnzeigeName,
            lage.NeueSequenznummer,
            bestätigung,
            rahmen,
            airtime,
            $"FB2-Mesh-Hop-ACK bereit: {eigeneStation} -> {vorherigerHop}.",
            $"Paket {empfangeneWeiterleitung.PaketId} wurde von {vorherigerHop} empfangen; kurzer Hop-ACK, geschätzt {airtime.Sekunden:0.0} s.");
        // The queue entry passes false where planned orders pass true, and it carries no evidence
        // reference.
        var warteschlangenEintrag = new Fb2MeshWarteschlangenEintrag(
            "FB2-MESH-HOP-ACK",
            vorherigerHop,
            auftrag.Status,
            rahmen.RahmenText,
            false,
            lage.NeueSequenznummer,
            string.Empty,
            string.Empty,
            string.Empty);
        // Plan, forwarding decision, evidence coupling and release are assembled by hand, so the
        // result has the same shape as an order from BereiteAuftrag. The route is a single hop
        // from this station to the previous hop.
        var plan = new Fb2MeshUebertragungsPlan(
            new Fb2HopEmpfehlung(
                new MeshRoute(eigeneStation, vorherigerHop, new[] { eigeneStation, vorherigerHop }, vorherigerHop, 1, 0, 100, 0, "Direkter Hop-ACK."),
                vorherigerHop,
                lage.Rahmen.Kopf.Modus,
                auftrag.ModusName,
                Fb2ModusKatalog.Hole(lage.Rahmen.Kopf.Modus).RohbitrateBitProSekunde,
                100,
                0,
                "Direkter Hop-ACK im empfangenen Modus."),
            null,
            "Direkter Hop-ACK vorbereitet.");
        var weiterleitungsbewertung = new Fb2MeshWeiterleitungsBewertung(
            Fb2MeshWeiterleitungsEntscheid.WeiterleitungBereit,
            true,
            true,
            vorherigerHop,
            auftrag.Status,
            auftrag.Detail,
            "Hop-ACK ohne weitere ACK-Kette senden.");
        var feldnachweisKopplung = new Fb2MeshFeldnachweisKopplung(
            true,
            "FB2-Mesh-Hop-ACK: Empfang dieses Hop-Pakets gilt als unmittelbare Hop-Spur.",
            "Der Hop-ACK bestätigt nur den gerade dekodierten Rahmen und ersetzt keinen Produktivnachweis für Nutzdaten.",
            "Kurz senden und danach normalen Weiterleitauftrag abarbeiten.",
            1,
            null);
        var freigabe = new Fb2MeshFreigabeBewertung(
            Fb2MeshFreigabeBlockade.Keine,
            true,
            true,
            "FB2-Mesh-Hop-ACK freigegeben.",
            "Bedienfreigabe, Kanalprüfung, Horchfenster und Sendesicherheit sind aktiv.",
            "Hop-ACK in die Warteschlange einreihen.");

        return new Fb2MeshAutomatikBewertung(
            Fb2MeshAutomatikEntscheid.AuftragBereit,
            true,
            plan,
            feldnachweisKopplung,
            freigabe,
            auftrag,
            warteschlangenEintrag,
            auftrag.Status,
            auftrag.Detail,
            "Hop-ACK vor oder zusammen mit dem Weiterleitauftrag priorisiert senden.");
    }

    /// <summary>
    /// Error replies are sent only for Text, DateiChunk and DateiNack payloads. Any other kind,
    /// including control payloads, gets a blocked evaluation, so errors do not trigger further
    /// errors. An allowed error becomes a new order from this station to the origin with 6 rest
    /// hops.
    /// </summary>
    private static Fb2MeshAutomatikBewertung BereiteFehlerantwort(
        Fb2MeshEmpfangsLage lage,
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        string eigeneStation,
        string fehlerCode,
        string meldung,
        IReadOnlyList<string> fehlerPfad)
    {
        if (!SollFehlerantwortBekommen(empfangeneWeiterleitung))
        {
            return ErzeugeGesperrteFehlerantwort(lage, empfangeneWeiterleitung, "FB2-Mesh-Fehlerantwort: Steuernutzlast wird nicht beantwortet.", "Zustellbestätigungen und Fehlerantworten erzeugen keine weitere Fehler-auf-Fehler-Kette.", "Steuernutzlast lokal protokollieren.");
        }

        // The error payload records the failing packet, origin, end target, this station as
        // reporter, the error code, the current Unix seconds, the formatted path and the message.
        var fehler = new MeshFehlerNutzlast(
            empfangeneWeiterleitung.PaketId,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            empfangeneWeiterleitung.EndzielRufzeichen,
            eigeneStation,
            fehlerCode,
            lage.Jetzt.ToUnixTimeSeconds(),
            FormatierePfad(fehlerPfad),
            meldung);

        return BereiteAuftrag(
            eigeneStation,
            eigeneStation,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            MeshFehlerCodec.Kodiere(fehler),
            "Fehler",
            new[] { eigeneStation },
            string.Empty,
            0,
            StandardRestHops,
            lage.Links,
            lage.Messungen,
            lage.Feldnachweise,
            lage.Betriebsprofil,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft,
            lage.Jetzt,
            lage.NeueSequenznummer);
    }

    /// <summary>
    /// Produces a blocked evaluation with no order, but still fills plan, evidence and release so
    /// callers see the usual fields. The planner searches a route from this station back to the
    /// packet's origin. Its next hop, if any, is shown in a Gesperrt preliminary decision that also
    /// drives the evidence and release checks.
    /// </summary>
    private static Fb2MeshAutomatikBewertung ErzeugeGesperrteFehlerantwort(
        Fb2MeshEmpfangsLage lage,
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        string status,
        string detail,
        string naechsteAktion)
    {
        var plan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(
            lage.EigeneStation,
            empfangeneWeiterleitung.UrsprungRufzeichen,
            lage.Links,
            lage.Messungen,
            lage.Jetzt,
            StandardRestHops,
            null,
            lage.Betriebsprofil,
            MaximalerAutomatikModus);
        var weiterleitung = new Fb2MeshWeiterleitungsBewertung(Fb2MeshWeiterleitungsEntscheid.Gesperrt, true, false, plan.Primaer?.NaechsterHop, status, detail, naechsteAktion);
        var feldnachweisKopplung = Fb2MeshFeldnachweisPruefung.Bewerte(
            lage.Feldnachweise,
            lage.EigeneStation,
            weiterleitung);
        var freigabe = Fb2MeshFreigabePruefung.Bewerte(new Fb2MeshFreigabeLage(
            weiterleitung,
            feldnachweisKopplung.FeldnachweisVorhanden,
            lage.BedienfreigabeAktiv,
            lage.KanalFreiPruefungAktiv,
            lage.Fb1HorchfensterAktiv,
            lage.SendesicherheitOk,
            lage.PttAktiv,
            lage.SendemotorLaeuft));

        return new Fb2MeshAutomatikBewertung(
            Fb2MeshAutomatikEntscheid.Gesperrt,
            false,
            plan,
            feldnachweisKopplung,
            freigabe,
            null,
            null,
            status,
            detail,
            naechsteAktion);
    }

    /// <summary>
    /// Shapes the result for a received packet that is refused but answered: decision Gesperrt and
    /// not delivered, with the error order and its queue entry relabelled FB2-MESH-FEHLER. The
    /// detail joins the caller's text and the error order's detail.
    /// </summary>
    private static Fb2MeshEmpfangsBewertung ErzeugeFehlerEmpfangsbewertung(
        MeshWeiterleitungNutzlast empfangeneWeiterleitung,
        Fb2MeshAutomatikBewertung fehlerAntwort,
        string status,
        string detail,
        string naechsteAktion)
    {
        return new Fb2MeshEmpfangsBewertung(
            Fb2MeshEmpfangsEntscheid.Gesperrt,
            false,
            true,
            empfangeneWeiterleitung,
            null,
            fehlerAntwort.Auftrag,
            fehlerAntwort.WarteschlangenEintrag is null ? null : fehlerAntwort.WarteschlangenEintrag with
            {
                Typ = "FB2-MESH-FEHLER",
                Status = $"Fehlerantwort für Mesh-Paket {empfangeneWeiterleitung.PaketId} bereit."
            },
            status,
            detail + " " + fehlerAntwort.Detail,
            naechsteAktion);
    }

    /// <summary>
    /// Exit for frames that carry no mesh payload. It returns no decoded payload and no orders, and
    /// its next action points to the normal direct FB2 path.
    /// </summary>
    private static Fb2MeshEmpfangsBewertung KeinMeshPaket(string status, string detail)
    {
        return new Fb2MeshEmpfangsBewertung(
            Fb2MeshEmpfangsEntscheid.KeinMeshPaket,
            false,
            false,
            null,
            null,
            null,
            null,
            status,
            detail,
            "Normalen FB2-Direktpfad auswerten.");
    }

    /// <summary>
    /// Preliminary decision for BereiteAuftrag. Orders that start at this station are judged only
    /// by whether a route exists. Forwarded orders go to Fb2MeshWeiterleitungsPruefung with the
    /// probe frame, the route and the route-length limit.
    /// </summary>
    private static Fb2MeshWeiterleitungsBewertung ErzeugeVorentscheidungFuerAuftrag(
        string eigeneStation,
        string ursprungRufzeichen,
        string endzielRufzeichen,
        MeshRoute? route,
        Fb2Rahmen probeRahmen,
        int restHops)
    {
        if (NormalisiereRufzeichen(eigeneStation).Equals(NormalisiereRufzeichen(ursprungRufzeichen), StringComparison.OrdinalIgnoreCase))
        {
            if (route is null)
            {
                return new Fb2MeshWeiterleitungsBewertung(
                    Fb2MeshWeiterleitungsEntscheid.RouteFehlt,
                    true,
                    false,
                    null,
                    "FB2-Mesh: keine Route nach " + NormalisiereRufzeichen(endzielRufzeichen) + ".",
                    "Eigener Mesh-Auftrag kann ohne nächsten Hop nicht eingeplant werden.",
                    "Nachbar-Baken sammeln und Route neu berechnen.");
            }

            return new Fb2MeshWeiterleitungsBewertung(
                Fb2MeshWeiterleitungsEntscheid.WeiterleitungBereit,
                true,
                true,
                route.NaechsterHop,
                $"FB2-Mesh-Auftrag vorbereitbar: {NormalisiereRufzeichen(endzielRufzeichen)} via {route.NaechsterHop}.",
                $"Eigener Ausgangsauftrag, Route {route.HopAnzahl} Hop(s), Sicherheit {route.SicherheitProzent} %, Latenz {route.GesamtLatenzMs} ms.",
                "Freigabekette prüfen und danach in die Warteschlange einreihen.");
        }

        var lage = new Fb2MeshWeiterleitungsLage(
            eigeneStation,
            probeRahmen,
            route,
            false,
            true,
            restHops);
        return Fb2MeshWeiterleitungsPruefung.Bewerte(lage);
    }

    /// <summary>
    /// NutzlastArt values treated as control payloads, compared case-insensitively. On receipt they
    /// get no hop ACK, and at their target they are consumed without a delivery confirmation.
    /// </summary>
    private static bool IstSteuerNutzlast(MeshWeiterleitungNutzlast weiterleitung)
    {
        return weiterleitung.NutzlastArt.Equals("HopBestaetigung", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Zustellbestaetigung", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Fehler", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Ping", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("Pong", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// This is an allow-list, not the complement of IstSteuerNutzlast. A kind that is neither a
    /// control payload nor listed here, such as any other custom kind, also gets no error reply.
    /// </summary>
    private static bool SollFehlerantwortBekommen(MeshWeiterleitungNutzlast weiterleitung)
    {
        return weiterleitung.NutzlastArt.Equals("Text", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("DateiChunk", StringComparison.OrdinalIgnoreCase)
            || weiterleitung.NutzlastArt.Equals("DateiNack", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Builds a new normalized path list. Blank entries are dropped, each entry is normalized, and
    /// the callsign is appended only if it is not already present. For example, ["a1 ", "", "B2"]
    /// with "c3" gives [A1, B2, C3], and with "b2" it gives [A1, B2]. The input list is not
    /// modified.
    /// </summary>
    private static IReadOnlyList<string> ErgaenzePfad(IReadOnlyList<string> pfad, string rufzeichen)
    {
        var ergebnis = pfad
            .Where(eintrag => !string.IsNullOrWhiteSpace(eintrag))
            .Select(NormalisiereRufzeichen)
            .ToList();
        var normalisiertesRufzeichen = NormalisiereRufzeichen(rufzeichen);
        if (!ergebnis.Any(eintrag => eintrag.Equals(normalisiertesRufzeichen, StringComparison.OrdinalIgnoreCase)))
        {
            ergebnis.Add(normalisiertesRufzeichen);
        }

        return ergebnis;
    }

    /// <summary>
    /// Readable path for confirmations and errors; for example, [a1, b2] becomes "A1 → B2".
    /// </summary>
    private static string FormatierePfad(IReadOnlyList<string> pfad)
    {
        return string.Join(" → ", pfad.Select(NormalisiereRufzeichen));
    }

    /// <summary>
    /// Canonical callsign form used for every comparison here: trimmed and upper-cased with the
    /// invariant culture. Null or blank input becomes UNBEKANNT, so two unknown stations compare
    /// equal.
    /// </summary>
    private static string NormalisiereRufzeichen(string? rufzeichen)
    {
        var ergebnis = (rufzeichen ?? string.Empty).Trim().ToUpperInvariant();
        return string.IsNullOrWhiteSpace(ergebnis) ? "UNBEKANNT" : ergebnis;
    }
}
