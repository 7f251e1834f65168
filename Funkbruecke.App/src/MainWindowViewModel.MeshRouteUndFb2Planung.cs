/*
 * Rebuilds the mesh views and the FB2 planning views from the current mesh links. AktualisiereMesh
 * takes one timestamp and one link snapshot, fills the link and reachability tables, then runs
 * route calculation, send enable and heartbeat planning. BerechneMeshRoute takes its own snapshot
 * and then refreshes FB2 planning, the field test view and the send enable, in that order.
 * AktualisiereFb2Planung derives the selected operating profile, link measurements and an encoded
 * link beacon. It then plans a primary and a backup hop and fills the mode tables and the send
 * plan. Each method reads DateTimeOffset.UtcNow itself, so snapshots taken by chained calls can
 * differ slightly in time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [RelayCommand]
    private void AktualisiereMesh()
    {
        // One timestamp serves the link ages, the reachability calculation, the diagnosis and the
        // heartbeat, so all of them describe the same moment.
        DateTimeOffset jetzt = DateTimeOffset.UtcNow;

        // Both tables below come from this single snapshot, so their counts in the status text
        // agree with each other.
        IReadOnlyList<MeshLink> links = ErzeugeMeshLinks(jetzt);
        MeshLinks.Clear();
        MeshRouten.Clear();

        // Sorting by sender and then by receiver keeps the row order stable between refreshes,
        // whatever order the links arrive in.
        foreach (MeshLink link in links
            .OrderBy(link => link.VonRufzeichen)
            .ThenBy(link => link.NachRufzeichen))
        {
            // Age is the snapshot time minus the last time the link was heard; a link heard 90 s
            // before jetzt passes a 90-second TimeSpan to FormatiereAlter.
            MeshLinks.Add(new MeshLinkZeile(
                link.VonRufzeichen,
                link.NachRufzeichen,
                $"{link.SignalQualitaetProzent} %",
                $"{link.LatenzMs} ms",
                $"{link.PaketverlustProzent} %",
                $"{link.VertrauenProzent} %",
                FormatiereAlter(jetzt - link.ZuletztGehoert)));
        }

        MeshErreichbarkeiten.Clear();

        foreach (MeshErreichbarkeit erreichbarkeit in MeshRoutenRechner.ErzeugeErreichbarkeiten(EigenesRufzeichen, links, jetzt))
        {
            MeshErreichbarkeiten.Add(new MeshErreichbarkeitZeile(
                erreichbarkeit.ZielRufzeichen,
                erreichbarkeit.NaechsterHop,
                erreichbarkeit.HopAnzahl.ToString(),
                $"{erreichbarkeit.LatenzMs} ms",
                $"{erreichbarkeit.SicherheitProzent} %"));
        }

        // The first two counts come from the collections just rebuilt; the learned count comes
        // from _meshGelernteLinks, which this method does not change.
        MeshStatus =
            $"Mesh aktualisiert: {MeshLinks.Count} Link(s), {MeshErreichbarkeiten.Count} erreichbare Station(en), {_meshGelernteLinks.Count} gelernt.";
        // A blank target means broadcast; otherwise the input is trimmed and upper-cased, so "
        // dl1abc " becomes "DL1ABC". The same normalization appears in BerechneMeshRoute and
        // AktualisiereFb2Planung and must stay identical there.
        string zielRufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? BroadcastRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();

        AktualisiereMeshMehrstationsDiagnose(zielRufzeichen, links, jetzt);
        // BerechneMeshRoute takes a fresh snapshot, runs the diagnosis again and refreshes FB2
        // planning, so this one command refreshes every dependent view.
        BerechneMeshRoute();
        // The send enable is evaluated a second time here, after BerechneMeshRoute has already
        // evaluated it, so the last result reflects the state after this method's own updates.
        AktualisiereEinfachSendefreigabe();
        PlaneFb2lWebHeartbeat(jetzt, links, "Mesh aktualisiert");
    }

    [RelayCommand]
    private void BerechneMeshRoute()
    {
        string zielRufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? BroadcastRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();

        DateTimeOffset jetzt = DateTimeOffset.UtcNow;
        IReadOnlyList<MeshLink> links = ErzeugeMeshLinks(jetzt);

        // Broadcast has no single destination, so the route calculator is skipped and the display
        // receives a null route.
        if (zielRufzeichen.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            AktualisiereMeshRouteAnzeige(zielRufzeichen, null);
            AktualisiereMeshMehrstationsDiagnose(zielRufzeichen, links, jetzt);
            AktualisiereFb2Planung();
            AktualisiereFeldtestKurzstart();
            AktualisiereEinfachSendefreigabe();

            return;
        }

        // The result is null when no route is found; it is passed on unchanged, and the display
        // decides how to show it.
        MeshRoute? route = MeshRoutenRechner.BerechneRoute(
            EigenesRufzeichen,
            zielRufzeichen,
            links,
            jetzt);

        // The refresh sequence is the same as in the broadcast branch, so both paths leave the
        // views consistent.
        AktualisiereMeshRouteAnzeige(zielRufzeichen, route);
        AktualisiereMeshMehrstationsDiagnose(zielRufzeichen, links, jetzt);
        AktualisiereFb2Planung();
        AktualisiereFeldtestKurzstart();
        AktualisiereEinfachSendefreigabe();
    }

    [RelayCommand]
    private void AktualisiereFb2Planung()
    {
        // The command always requests the full lab analysis; the overload with the flag also
        // allows the shorter recommendation path.
        AktualisiereFb2Planung(vollstaendigeLaboranalyse: true);
    }

    private void AktualisiereFb2Planung(bool vollstaendigeLaboranalyse)
    {
        DateTimeOffset jetzt = DateTimeOffset.UtcNow;
        // The profile is resolved first because the measurements, the beacon, the hop plan and the
        // mode table all depend on it.
        Fb2Betriebsprofil betriebsprofil = ErmittleFb2Betriebsprofil();
        Fb2BetriebsprofilDefinition profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);

        IReadOnlyList<MeshLink> links = ErzeugeMeshLinks(jetzt);
        IReadOnlyList<Fb2LinkModusMessung> messungen = ErzeugeFb2LinkMessungen(links, jetzt, betriebsprofil);
        Fb2LinkBake linkBake = ErzeugeFb2LinkBake(jetzt, messungen, betriebsprofil);
        // The encoded beacon text is used for the preview length, the airtime estimate, and as the
        // fallback reference text for the mode table.
        string linkBakeText = Fb2LinkBakeCodec.Kodiere(linkBake);

        // The beacon airtime is estimated in the robust 2-FSK mode, so the preview shows a
        // conservative upper bound rather than the fastest allowed mode.
        Fb2AirtimeSchaetzung linkBakeAirtime = Fb2AirtimeSchaetzer.SchaetzeText(
            linkBakeText,
            Fb2UebertragungsModus.ZweiFskRobust,
            0,
            96);

        Fb2LinkBakeNachbarn.Clear();

        // The neighbor rows follow the order of linkBake.Nachbarn, and each mode is shown by its
        // short catalog name.
        foreach (Fb2LinkBakeNachbar nachbar in linkBake.Nachbarn)
        {
            Fb2LinkBakeNachbarn.Add(new Fb2LinkBakeNachbarZeile(
                nachbar.Rufzeichen,
                Fb2ModusKatalog.Hole(nachbar.MaximalModus).Kurzname,
                Fb2ModusKatalog.Hole(nachbar.StabilerModus).Kurzname,
                $"{nachbar.ZuverlaessigkeitProzent} %",
                $"{nachbar.AckZeitMs} ms",
                FormatiereAlter(TimeSpan.FromSeconds(nachbar.AlterSekunden))));
        }

        Fb2LinkBakeVorschau =
            $"FB2L-Vorschau: {linkBakeText.Length} Zeichen, {linkBake.Nachbarn.Count} Nachbar(n), robust geschätzt {FormatiereFb2Dauer(linkBakeAirtime.Sekunden)}.";

        string zielRufzeichen = string.IsNullOrWhiteSpace(MeshZielRufzeichen)
            ? BroadcastRufzeichen
            : MeshZielRufzeichen.Trim().ToUpperInvariant();

        // The planner is limited by the current maximum hop count and the maximum link age, and it
        // gets the same link snapshot as the measurements.
        Fb2MeshUebertragungsPlan plan = Fb2MeshModusPlaner.PlanePrimaerUndErsatz(
            EigenesRufzeichen,
            zielRufzeichen,
            links,
            messungen,
            jetzt,
            MeshMaximaleHopsAktuell,
            MeshLinkMaximalesAlter,
            betriebsprofil);

        // A null primary hop means the planner found no route to the normalized target.
        Fb2PrimaerHopStatus = plan.Primaer is null
            ? $"FB2-Primär-Hop: keine Route nach {zielRufzeichen}."
            : $"FB2-Primär: {plan.Primaer.NaechsterHop}, {plan.Primaer.ModusName}, {plan.Primaer.ZuverlaessigkeitProzent} %, ACK {plan.Primaer.AckZeitMs} ms.";

        Fb2ErsatzHopStatus = plan.Ersatz is null
            ? "FB2-Ersatz: kein unabhängiger Ersatz-Hop bekannt."
            : $"FB2-Ersatz: {plan.Ersatz.NaechsterHop}, {plan.Ersatz.ModusName}, {plan.Ersatz.ZuverlaessigkeitProzent} %, ACK {plan.Ersatz.AckZeitMs} ms.";

        Fb2BetriebsprofilStatus =
            $"FB2-Betriebsprofil {profilDefinition.AnzeigeName}: Standard {Fb2ModusKatalog.Hole(profilDefinition.StandardModus).AnzeigeName}, schnellster erlaubter Modus {Fb2ModusKatalog.Hole(profilDefinition.SchnellsterErlaubterModus).AnzeigeName}, max. {profilDefinition.MaximaleBandbreiteHz} Hz. Auswahl wird im Stationsprofil gespeichert.";

        // The planner's message is kept, and the active profile plus a note that sending still
        // uses FB1 are appended.
        Fb2PlanStatus = plan.Meldung +
            $" Profil {profilDefinition.AnzeigeName}; der aktuelle Sendepfad bleibt FB1.";

        AktualisiereFb2MeshModusentscheidung(plan, messungen, profilDefinition);

        // The reference text is the frame text of the first queued job whose frame text is not
        // blank; with an empty queue or only blank frames, the beacon text is used instead.
        string aktuellerHintergrundRahmenText = Sendewarteschlange
            .FirstOrDefault(auftrag => !string.IsNullOrWhiteSpace(auftrag.RahmenText))
            ?.RahmenText
            ?? linkBakeText;

        AktualisiereFb2ModusTabelle(aktuellerHintergrundRahmenText, betriebsprofil);
        // The full path computes narrowband recommendations against the reference text; the short
        // variant gets only the profile.
        if (vollstaendigeLaboranalyse)
        {
            AktualisiereFb2SchmalbandEmpfehlungen(betriebsprofil, aktuellerHintergrundRahmenText);
        }
        else
        {
            AktualisiereFb2SchmalbandEmpfehlungenKurz(betriebsprofil);
        }

        // The send plan comes last because it needs the measurements and the finished hop plan.
        AktualisiereFb2Sendeplan(messungen, plan, jetzt, betriebsprofil);
    }

    private void AktualisiereFb2MeshModusentscheidung(
        Fb2MeshUebertragungsPlan plan,
        IReadOnlyList<Fb2LinkModusMessung> messungen,
        Fb2BetriebsprofilDefinition profilDefinition)
    {
        // The table always ends up with exactly two rows, primary first and backup second, even
        // when a hop is missing.
        Fb2MeshModusentscheidungen.Clear();
        FuegeFb2MeshModusentscheidungHinzu("Primär", plan.Primaer, messungen, profilDefinition);
        FuegeFb2MeshModusentscheidungHinzu("Ersatz", plan.Ersatz, messungen, profilDefinition);

        Fb2MeshModusentscheidungStatus = plan.Primaer is null
            ? "Mesh-Modusentscheidung: keine Route."
            : $"Mesh-Modusentscheidung: {plan.Primaer.NaechsterHop} mit {plan.Primaer.ModusName}; Ersatz {(plan.Ersatz is null ? "offen" : plan.Ersatz.NaechsterHop + " mit " + plan.Ersatz.ModusName)}.";
        Fb2MeshModusentscheidungDetail =
            $"{plan.Meldung} Profil: {profilDefinition.AnzeigeName}, max. {profilDefinition.MaximaleBandbreiteHz} Hz.";
        // When there is no primary hop, the event shows "keine Route" and its last argument is an
        // empty string.
        FuegeFb2LiveEreignisHinzu(
            "Mesh-Modus",
            plan.Primaer?.ModusName ?? "keine Route",
            Fb2MeshModusentscheidungDetail,
            plan.Primaer?.ModusName ?? "");
    }

    private void FuegeFb2MeshModusentscheidungHinzu(
        string rolle,
        Fb2HopEmpfehlung? hop,
        IReadOnlyList<Fb2LinkModusMessung> messungen,
        Fb2BetriebsprofilDefinition profilDefinition)
    {
        if (hop is null)
        {
            Fb2MeshModusentscheidungen.Add(new Fb2MeshModusentscheidungZeile(
                rolle,
                "-",
                "-",
                "keine Route",
                "Kein unabhängiger Hop bekannt."));
            return;
        }

        // The measurement is matched to the hop's next callsign without regard to case, and the
        // first match wins. Without a match, the diagnosis and recommendation fall back to route
        // and hop data.
        Fb2LinkModusMessung? messung = messungen.FirstOrDefault(eintrag =>
            eintrag.NachbarRufzeichen.Equals(hop.NaechsterHop, StringComparison.OrdinalIgnoreCase));
        string diagnose = messung is null
            ? $"Route {hop.Route.HopAnzahl} Hop(s), Sicherheit {hop.Route.SicherheitProzent} %, ACK {hop.AckZeitMs} ms"
            : $"aktuell {Fb2ModusKatalog.Hole(messung.AktuellerModus).AnzeigeName}, stabil {Fb2ModusKatalog.Hole(messung.StabilerMaximalModus).AnzeigeName}, Verlust {messung.PaketverlustProzent} %, ACK {messung.AckZeitMs} ms";
        string empfehlung = messung is null
            ? hop.Meldung + " Profilgrenze " + profilDefinition.AnzeigeName + "."
            : $"{hop.Meldung} Profilgrenze {profilDefinition.AnzeigeName}, maximal {Fb2ModusKatalog.Hole(messung.ProfilMaximalModus).AnzeigeName}.";

        Fb2MeshModusentscheidungen.Add(new Fb2MeshModusentscheidungZeile(
            rolle,
            hop.NaechsterHop,
            hop.ModusName,
            diagnose,
            empfehlung));
    }

    /// <summary>
    /// The explicit selection takes precedence; otherwise the mode display text decides. "FM breit"
    /// and "FM-Labor" are checked before plain "FM" because they also contain "FM". So "FM breit"
    /// gives FmBreitLabor, "FM" gives FmNormal, and anything else gives SsbSchmal.
    /// </summary>
    private Fb2Betriebsprofil ErmittleFb2Betriebsprofil()
    {
        if (AusgewaehltesFb2Betriebsprofil is not null)
        {
            return AusgewaehltesFb2Betriebsprofil.Profil;
        }

        if (BetriebsartAnzeige.Contains("FM breit", StringComparison.OrdinalIgnoreCase)
            || BetriebsartAnzeige.Contains("FM-Labor", StringComparison.OrdinalIgnoreCase))
        {
            return Fb2Betriebsprofil.FmBreitLabor;
        }

        if (BetriebsartAnzeige.Contains("FM", StringComparison.OrdinalIgnoreCase))
        {
            return Fb2Betriebsprofil.FmNormal;
        }

        return Fb2Betriebsprofil.SsbSchmal;
    }

    private void AktualisiereFb2ModusTabelle(string referenzText, Fb2Betriebsprofil betriebsprofil)
    {
        Fb2BetriebsprofilDefinition profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
        Fb2Modi.Clear();

        // Every catalog mode is listed in ascending raw bit rate, and each airtime is estimated
        // from the same reference text, so the rows can be compared directly.
        foreach (Fb2ModusDefinition definition in Fb2ModusKatalog.Alle.OrderBy(definition => definition.RohbitrateBitProSekunde))
        {
            Fb2AirtimeSchaetzung schaetzung = Fb2AirtimeSchaetzer.SchaetzeText(
                referenzText,
                definition.Modus,
                24,
                96);
            // Modes the profile does not allow stay in the table and are marked "gesperrt" instead
            // of showing the profile's short name.
            bool erlaubt = Fb2BetriebsprofilKatalog.IstModusErlaubt(betriebsprofil, definition.Modus);
            Fb2Modi.Add(new Fb2ModusZeile(
                definition.Kurzname,
                definition.AnzeigeName,
                $"{definition.RohbitrateBitProSekunde} bit/s",
                $"{(definition.IstOfdm ? "OFDM" : "Einzelträger")} · {definition.GeschaetzteBandbreiteHz} Hz",
                erlaubt ? profilDefinition.Kurzname : "gesperrt",
                FormatiereFb2Dauer(schaetzung.Sekunden)));
        }
    }
}
