/*
 * Plans and gates a two-station FB2 radio trial in which station A queues one message and station
 * B answers automatically. Auftrag normalises the trial data and attaches the fixed seven-step
 * StandardSchritte list, and ErzeugeNachweise turns those steps into evidence entries whose
 * statuses BewerteStartfreigabe later checks. The other Bewerte methods each turn a
 * caller-supplied situation record into a result with a ready flag, a status text, a detail, a
 * next action and the failed or rated points. BewertePraxisblock and BewertePraxistestBereitschaft
 * take earlier results as input. In every evaluation, the first failing check in code order
 * becomes the next action, so reordering checks changes what the user is told first.
 */
namespace Funkbruecke.Core.Kern;

public static class Fb2ZweiStationenFunkversuchPlan
{
    /// <summary>
    /// Seven fixed steps are numbered "1" to "7" as strings. ErzeugePflichtnachweis keys on exactly
    /// these strings, so renumbering them, for example to "01", makes the evidence text fall back
    /// to the step instruction. This order is also the order of the summary text built by Auftrag
    /// and of the evidence list, where only the first entry starts as ready.
    /// </summary>
    public static IReadOnlyList<Fb2ZweiStationenFunkversuchSchritt> StandardSchritte { get; } =
        [
            new Fb2ZweiStationenFunkversuchSchritt(
                "1",
                "Versuchsdaten bestätigen",
                "Station A, Station B, Frequenz, Betriebsart, Leistung, Modus und Abbruchwort werden laut bestätigt.",
                "Bei Abweichung nicht senden."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "2",
                "RX und Horchfenster starten",
                "Beide Stationen lassen Audio-RX, FB2-Dauer-RX, Kanalprüfung und FB2-/FB2L-Horchfenster laufen.",
                "Bei gültigem fremdem Rahmen oder unklarer PTT abbrechen."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "3",
                "Station A reiht Nachricht ein",
                "Station A legt genau eine FB2-Nutzdatennachricht in die Warteschlange; der Nutzer löst keine manuelle Sendetaste aus.",
                "Kein zweiter Nutzauftrag und kein manueller TX ohne neue Absprache."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "4",
                "Station A sendet automatisch",
                "Die Sendeautomatik prüft Kanal, Horchfenster, Modus, Audioausgang und PTT-Lage und sendet nur bei freier Lage.",
                "Bei belegtem Kanal, fehlendem Audioausgang oder PTT-Unklarheit wartet der Auftrag."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "5",
                "Station B wertet RX aus",
                "Station B prüft Text, Zielrufzeichen, Sequenz, Modus, CRC und bereitet OK oder Wiederholen automatisch über die Warteschlange vor.",
                "Bei falschem Ziel, CRC-Fehler oder unlesbarem Text Wiederholen dokumentieren."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "6",
                "Station B antwortet automatisch",
                "Station B lässt die vorbereitete OK- oder Wiederholen-Antwort in der Warteschlange; die Sendeautomatik übernimmt den Rückweg.",
                "Bei belegtem Kanal wartet der Kanalwächter."),
            new Fb2ZweiStationenFunkversuchSchritt(
                "7",
                "Antwort prüfen und Protokoll sichern",
                "Station A ordnet OK oder Wiederholen der offenen Sequenz zu; QSO-Protokoll, Frequenz, Modus, Stationen, Ergebnis und Auffälligkeiten werden gespeichert.",
                "Ohne Antwortzuordnung und Protokoll zählt der Versuch nicht als Nachweis.")
        ];

    /// <summary>
    /// Builds the trial record after trimming the text inputs and replacing blank ones with fixed
    /// placeholders; leistungWatt is used exactly as passed. The returned summary combines a header
    /// line with all standard steps.
    /// </summary>
    public static Fb2ZweiStationenFunkversuch Auftrag(
        string stationA,
        string stationB,
        string frequenz,
        string betriebsart,
        int leistungWatt,
        string modusKurzname)
    {
        // Null or blank input becomes a placeholder instead of an exception, for example null
        // stationA yields "Station A". Such placeholders are non-blank, so they pass the later
        // IsNullOrWhiteSpace checks on the trial record.
        stationA = BereinigeText(stationA, "Station A");
        stationB = BereinigeText(stationB, "Station B");
        frequenz = BereinigeText(frequenz, "Frequenz offen");
        betriebsart = BereinigeText(betriebsart, "Betriebsart offen");
        modusKurzname = BereinigeText(modusKurzname, "Modus offen");

        // Example: " X ", "Y", "14.074", "USB", 10 and "M" give "X → Y, 14.074, USB, 10 W, M".
        var kopf = $"{stationA} → {stationB}, {frequenz}, {betriebsart}, {leistungWatt} W, {modusKurzname}";
        // Steps are joined with single spaces, each written as "Nummer. Name: Anweisung", giving
        // "1. Versuchsdaten bestätigen: Station A, … 2. RX und Horchfenster starten: …". Abort
        // rules are not part of this text.
        var schritte = string.Join(" ", StandardSchritte.Select(schritt => $"{schritt.Nummer}. {schritt.Name}: {schritt.Anweisung}"));
        return new Fb2ZweiStationenFunkversuch(
            stationA,
            stationB,
            frequenz,
            betriebsart,
            leistungWatt,
            modusKurzname,
            "FB2-Zwei-Stationen-Versuch vorbereitet.",
            kopf + ". " + schritte,
            "RX zuerst, Nutzer legt nur Nachrichten in die Warteschlange; Sendeautomatik, Auto-OK, Kanalwächter und Protokollpflicht bleiben aktiv.",
            StandardSchritte);
    }

    /// <summary>
    /// Creates one evidence entry per step of the trial, in step order. Only the entry at index 0
    /// starts as "bereit"; all others start as "offen", which IstNachweisBereit rejects. As a
    /// result, feeding this list straight into BewerteStartfreigabe leaves every step after the
    /// first as an open point.
    /// </summary>
    public static IReadOnlyList<Fb2ZweiStationenFunkversuchNachweis> ErzeugeNachweise(
        Fb2ZweiStationenFunkversuch versuch)
    {
        ArgumentNullException.ThrowIfNull(versuch);
        // ToArray runs the projection once, so the returned list is fixed and is not recomputed on
        // each enumeration.
        return versuch.Schritte
            .Select((schritt, index) => new Fb2ZweiStationenFunkversuchNachweis(
                schritt.Nummer,
                schritt.Name,
                index == 0 ? "bereit" : "offen",
                ErzeugePflichtnachweis(schritt),
                schritt.Anweisung,
                schritt.Abbruchregel))
            .ToArray();
    }

    /// <summary>
    /// Collects every unmet start precondition: first the five confirmation flags in fixed order,
    /// then each evidence entry not marked ready. Start is released only when that list is empty.
    /// Otherwise, the first collected text becomes NaechsteAktion and all texts are returned as
    /// OffenePunkte.
    /// </summary>
    public static Fb2ZweiStationenStartfreigabe BewerteStartfreigabe(
        Fb2ZweiStationenStartfreigabeLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        // Versuch is checked up front because both result branches format its station names.
        ArgumentNullException.ThrowIfNull(lage.Versuch);

        var fehler = new List<string>();

        // The order of these checks decides NaechsteAktion: when several checks fail, the Windows
        // confirmation is reported first.
        if (!lage.WindowsX64PraxistestBestaetigt)
        {
            fehler.Add("Windows-x64-Start und Bedienbarkeit am Zielrechner bestätigen.");
        }

        if (!lage.AudioPfadTrockenGeprueft)
        {
            fehler.Add("Audio-TX/RX-Pfad lokal trocken prüfen.");
        }

        if (!lage.Ft991aTrockenlaufBestaetigt)
        {
            fehler.Add("FT-991A-CAT-/Audio-Trockenlauf ohne Aussendung bestätigen.");
        }

        if (!lage.TestleitungBestaetigt)
        {
            fehler.Add("Testleitung, Gegenstation, Frequenz, Leistung und Abbruchwort bewusst bestätigen.");
        }

        if (!lage.ProduktiverFb2TxWeiterGesperrt)
        {
            fehler.Add("Unbeaufsichtigten produktiven FB2-TX wieder sperren.");
        }

        // lage.Nachweise and each entry's Status must be non-null, because foreach and
        // IstNachweisBereit dereference them without a check. An empty list adds no open points.
        foreach (var nachweis in lage.Nachweise)
        {
            if (!IstNachweisBereit(nachweis.Status))
            {
                // Open evidence is reported as number, name and required proof text, for example
                // "3 Station A reiht Nachricht ein: Einziger FB2-Nutzauftrag …".
                fehler.Add($"{nachweis.Nummer} {nachweis.Name}: {nachweis.Pflichtnachweis}");
            }
        }

        // Example: all five flags are true and Nachweise comes straight from ErzeugeNachweise for
        // the seven standard steps. This gives six open points, the Detail "…: 6 offene
        // Pflichtpunkte." and the NaechsteAktion "2 RX und Horchfenster starten: RX beider
        // Stationen aktiv; …".
        if (fehler.Count > 0)
        {
            return new Fb2ZweiStationenStartfreigabe(
                StartFreigegeben: false,
                Status: "FB2-Zwei-Stationen-Start gesperrt.",
                Detail: $"{lage.Versuch.StationA} → {lage.Versuch.StationB}: {fehler.Count} offene Pflichtpunkte.",
                NaechsteAktion: fehler[0],
                OffenePunkte: fehler);
        }

        // Reached only when no flag failed and every evidence entry is "bereit", "OK" or
        // "bestätigt".
        return new Fb2ZweiStationenStartfreigabe(
            StartFreigegeben: true,
            Status: "FB2-Zwei-Stationen-Start bereit.",
            Detail: $"{lage.Versuch.StationA} → {lage.Versuch.StationB}, {lage.Versuch.Frequenz}, {lage.Versuch.Betriebsart}, {lage.Versuch.LeistungWatt} W, {lage.Versuch.ModusKurzname}.",
            NaechsteAktion: "Genau einen Warteschlangenauftrag einreihen, RX beider Stationen laufen lassen und Feldnachweis nach dem Rundlauf speichern.",
            OffenePunkte: Array.Empty<string>());
    }

    /// <summary>
    /// Checks that both stations match in version, frequency, profile and mode. It also checks that
    /// the queue, PTT, start stage, RX and channel watch are in the required state. Each failed
    /// check adds its text in code order, and the first one becomes NaechsteAktion.
    /// </summary>
    public static Fb2ZweiStationenPraxisstartBewertung BewertePraxisstart(
        Fb2ZweiStationenFunkversuch versuch,
        Fb2ZweiStationenPraxisstartLage lage)
    {
        ArgumentNullException.ThrowIfNull(versuch);
        ArgumentNullException.ThrowIfNull(lage);

        var offenePunkte = new List<string>();

        // Local helper that captures offenePunkte and records the text only when the condition is
        // false.
        void FuegeWennFalsch(bool bedingung, string punkt)
        {
            if (!bedingung)
            {
                offenePunkte.Add(punkt);
            }
        }

        // StimmenUeberein trims and ignores case, so " 14.074" and "14.074 " match. Two blank
        // values do not match, so a value missing on both stations still counts as a mismatch.
        FuegeWennFalsch(
            StimmenUeberein(lage.VersionStationA, lage.VersionStationB),
            "Beide Stationen müssen dieselbe FunkBrücke-Version verwenden.");
        FuegeWennFalsch(
            StimmenUeberein(lage.FrequenzStationA, lage.FrequenzStationB),
            "Beide Stationen müssen dieselbe Frequenz anzeigen.");
        FuegeWennFalsch(
            StimmenUeberein(lage.ProfilStationA, lage.ProfilStationB),
            "Beide Stationen müssen dasselbe FB2-Profil verwenden.");
        FuegeWennFalsch(
            StimmenUeberein(lage.ModusStationA, lage.ModusStationB),
            "Beide Stationen müssen denselben FB2-Modus für den Versuch verwenden.");
        // Both parts are required: a count of 1 with the queue flag false fails, and so does a
        // count of 2 with the flag true.
        FuegeWennFalsch(
            lage.StationAAuftragsAnzahl == 1 && lage.StationAAuftragInWarteschlange,
            "Station A darf genau einen FB2-Nutzauftrag in der Warteschlange haben.");
        FuegeWennFalsch(
            lage.StationBAutoOkBereit,
            "Station B muss Auto-OK in die Warteschlange einreihen können.");
        FuegeWennFalsch(
            lage.StationAKeineManuellePtt && lage.StationBKeineManuellePtt,
            "Beide Nutzer dürfen keine manuelle PTT auslösen; gesendet wird nur über die Sendeautomatik.");
        // Only the AutomatikBereit stage passes; any other Fb2DirektPraxisstartStufe value adds an
        // open point.
        FuegeWennFalsch(
            lage.StationAPraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit,
            "Station A muss in der Praxisstartstufe 'automatisches Senden bereit' stehen.");
        FuegeWennFalsch(
            lage.StationBPraxisstartStufe == Fb2DirektPraxisstartStufe.AutomatikBereit,
            "Station B muss in der Praxisstartstufe 'automatisches Senden bereit' stehen.");
        FuegeWennFalsch(
            lage.RxBeiderStationenAktiv,
            "Audio-RX und FB2-Dauer-RX müssen auf beiden Stationen laufen.");
        FuegeWennFalsch(
            lage.KanalwacheBeiderStationenAktiv,
            "Kanalprüfung und FB-Horchfenster müssen auf beiden Stationen aktiv sein.");

        // With any open point, the result is locked, the count appears in Detail (for example "2
        // offene Praxispunkte."), and the first point is the next action.
        if (offenePunkte.Count > 0)
        {
            return new Fb2ZweiStationenPraxisstartBewertung(
                IstBereit: false,
                Status: "FB2-Zwei-Stationen-Praxisstart gesperrt.",
                Detail: $"{versuch.StationA} -> {versuch.StationB}: {offenePunkte.Count} offene Praxispunkte.",
                NaechsteAktion: offenePunkte[0],
                OffenePunkte: offenePunkte);
        }

        // Only station A's values are shown. On this path they already equal station B's under
        // StimmenUeberein, differing at most in letter case and surrounding spaces.
        return new Fb2ZweiStationenPraxisstartBewertung(
            IstBereit: true,
            Status: "FB2-Zwei-Stationen-Praxisstart bereit.",
            Detail: $"{versuch.StationA} -> {versuch.StationB}: Version {BereinigeText(lage.VersionStationA, "unbekannt")}, {BereinigeText(lage.FrequenzStationA, versuch.Frequenz)}, {BereinigeText(lage.ProfilStationA, versuch.Betriebsart)}, {BereinigeText(lage.ModusStationA, versuch.ModusKurzname)}. Genau ein Warteschlangenauftrag, Auto-OK und RX beider Stationen sind bereit.",
            NaechsteAktion: "Station A reiht den vorbereiteten Auftrag ein; danach übernehmen Kanalwache, Sendeautomatik, RX und Auto-OK den Rundlauf.",
            OffenePunkte: Array.Empty<string>());
    }

    /// <summary>
    /// Rates seven automation points and reports ready only when all of them pass. Each point is
    /// "OK" or "Offen"; the first open point supplies NaechsteAktion, and the waiting status counts
    /// how many passed.
    /// </summary>
    public static Fb2ZweiStationenAutomatikablauf BewerteAutomatikablauf(
        Fb2ZweiStationenAutomatiklage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Versuch);

        // The array order is the order in which the next action is chosen. For point 01, StationA
        // "x1" and StationB "X1" are equal when case is ignored, so the point stays open.
        var punkte = new[]
        {
            Punkt(
                "01",
                "Rollen",
                !string.IsNullOrWhiteSpace(lage.Versuch.StationA)
                && !string.IsNullOrWhiteSpace(lage.Versuch.StationB)
                && !lage.Versuch.StationA.Equals(lage.Versuch.StationB, StringComparison.OrdinalIgnoreCase),
                "Station A sendet zuerst; Station B hört und antwortet automatisch.",
                "Station A und Station B mit unterschiedlichen Rufzeichen festlegen."),
            Punkt(
                "02",
                "RX und Kanalwache",
                lage.RxBeiderStationenAktiv && lage.KanalwacheBeiderStationenAktiv,
                "Audio-RX, FB2-Dauer-RX, Kanalprüfung und FB2-/FB2L-Horchfenster laufen auf beiden Stationen.",
                "Auf beiden Stationen RX, Kanalprüfung und Horchfenster starten."),
            Punkt(
                "03",
                "Warteschlange",
                lage.StationANurEinWarteschlangenauftrag,
                "Station A hat genau einen Nutzdatenauftrag in der Warteschlange; der Nutzer reiht nur ein und drückt keine Sendetaste.",
                "Nachricht nur einreihen, doppelte Nutzaufträge entfernen und manuelle PTT weglassen."),
            Punkt(
                "04",
                "Modus",
                lage.GeplanterModusSichtbar && !string.IsNullOrWhiteSpace(lage.GeplanterModus),
                $"Geplanter Sendemodus ist sichtbar: {BereinigeText(lage.GeplanterModus, lage.Versuch.ModusKurzname)}.",
                "Sendemodus vor dem Einreihen berechnen und sichtbar anzeigen."),
            Punkt(
                "05",
                "Automatik-TX/RX",
                lage.RxNachTxAutomatisch && lage.KeineManuellePtt,
                "FunkBrücke sendet über die Sendeautomatik und stellt RX nach TX automatisch wieder her.",
                "Manuelle PTT vermeiden und RX-nach-TX-Pfad prüfen."),
            Punkt(
                "06",
                "Auto-OK",
                lage.StationBAutoOkUeberWarteschlange,
                "Station B reiht OK oder Wiederholen automatisch über die Warteschlange ein.",
                "Auto-OK/Rückantwort auf Station B prüfen."),
            Punkt(
                "07",
                "Nachweis",
                lage.ProtokollOderFeldnachweisBereit,
                "QSO-Protokoll oder Feldnachweis ist nach passendem OK speicherbar.",
                "Nach dem Rundlauf QSO-Protokoll oder Feldnachweis sichern.")
        };

        var blocker = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");
        // The first point still open, in array order.
        var offen = punkte.FirstOrDefault(punkt => punkt.Status == "Offen");
        // Number of passed points for the waiting status; for example, 5 of 7 gives "wartet: 5/7
        // Punkt(e) bereit.".
        var ok = punkte.Count(punkt => punkt.Status == "OK");

        // Static local function used by the array above. It turns the bool into the status "OK" or
        // "Offen" and prefixes the evidence text of open points with "Offen: ".
        static Fb2ZweiStationenAutomatikpunkt Punkt(
            string nummer,
            string bereich,
            bool ok,
            string nachweis,
            string naechsteAktion)
            => new(
                nummer,
                bereich,
                ok ? "OK" : "Offen",
                ok ? nachweis : $"Offen: {nachweis}",
                naechsteAktion);

        var istBereit = blocker is null && offen is null;
        var status = istBereit
            ? "FB2-Zwei-Stationen-Automatik bereit."
            : blocker is not null
                ? $"FB2-Zwei-Stationen-Automatik gesperrt: {blocker.Bereich}."
                : $"FB2-Zwei-Stationen-Automatik wartet: {ok}/{punkte.Length} Punkt(e) bereit.";
        // The mode shown is the planned mode, falling back to the trial's ModusKurzname when the
        // planned mode is blank. A blank EigeneRolle shows as "offen".
        var detail =
            $"{lage.Versuch.StationA} → {lage.Versuch.StationB}, Rolle {BereinigeText(lage.EigeneRolle, "offen")}, {BereinigeText(lage.Versuch.Frequenz, "Frequenz offen")}, {BereinigeText(lage.Versuch.Betriebsart, "Betriebsart offen")}, " +
            $"Modus {BereinigeText(lage.GeplanterModus, lage.Versuch.ModusKurzname)}. " +
            "Der Nutzer legt nur Nachrichten in die Warteschlange; Senden, Rückantwort und RX-Rückkehr laufen automatisch.";
        // Priority order: a blocking point's action, then the first open point's action, then the
        // general instruction used when everything passed.
        var naechsteAktion = blocker?.NaechsteAktion
            ?? offen?.NaechsteAktion
            ?? "Nachricht einreihen, Automatiklauf beobachten und nach passendem OK den Nachweis sichern.";

        // The result carries all seven points, including the passed ones, so a display can list
        // each area with its status.
        return new Fb2ZweiStationenAutomatikablauf(
            istBereit,
            status,
            detail,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Combines the trial data with four earlier results into five areas, and any area that is not
    /// ready blocks the whole block. The blocking area's own detail and next action are passed
    /// through, so the user sees the upstream instruction, for example hardwarepfad.NaechsteAktion
    /// when the FT-991A path is not ready.
    /// </summary>
    public static Fb2ZweiStationenPraxisblock BewertePraxisblock(
        Fb2ZweiStationenFunkversuch versuch,
        Fb2ZweiStationenPraxisstartBewertung praxisstart,
        Ft991aEchterHardwarepfadBewertung hardwarepfad,
        Fb2ZweiStationenAutomatikablauf automatikablauf,
        Fb2EinfachQsoAblaufStatus qsoAblauf)
    {
        ArgumentNullException.ThrowIfNull(versuch);
        ArgumentNullException.ThrowIfNull(praxisstart);
        ArgumentNullException.ThrowIfNull(hardwarepfad);
        ArgumentNullException.ThrowIfNull(automatikablauf);
        ArgumentNullException.ThrowIfNull(qsoAblauf);

        // Requires two different non-blank stations, compared case-insensitively, plus a non-blank
        // frequency and mode. Placeholder texts set by Auftrag, such as "Frequenz offen", count as
        // non-blank here.
        var versuchBereit = !string.IsNullOrWhiteSpace(versuch.StationA)
            && !string.IsNullOrWhiteSpace(versuch.StationB)
            && !versuch.StationA.Equals(versuch.StationB, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(versuch.Frequenz)
            && !string.IsNullOrWhiteSpace(versuch.ModusKurzname);

        // Point 05 passes only for the phases NachrichtVorbereiten, Sendebereit, WartetAufAntwort
        // and Bestaetigt; any other Fb2EinfachQsoBedienphase blocks.
        var punkte = new[]
        {
            PraxisblockPunkt(
                "01",
                "Versuchsdaten",
                versuchBereit,
                $"{BereinigeText(versuch.StationA, "Station A")} -> {BereinigeText(versuch.StationB, "Station B")}, {BereinigeText(versuch.Frequenz, "Frequenz offen")}, {BereinigeText(versuch.ModusKurzname, "Modus offen")}.",
                "Stationspaar, Frequenz, Profil, Modus, Leistung und Abbruchregel festlegen."),
            PraxisblockPunkt(
                "02",
                "FT-991A-Hardwarepfad",
                hardwarepfad.IstBereit,
                hardwarepfad.Detail,
                hardwarepfad.NaechsteAktion),
            PraxisblockPunkt(
                "03",
                "Zwei-Stationen-Praxisstart",
                praxisstart.IstBereit,
                praxisstart.Detail,
                praxisstart.NaechsteAktion),
            PraxisblockPunkt(
                "04",
                "Sendeautomatik",
                automatikablauf.IstBereit,
                automatikablauf.Detail,
                automatikablauf.NaechsteAktion),
            PraxisblockPunkt(
                "05",
                "QSO-Ablauf",
                qsoAblauf.Phase is Fb2EinfachQsoBedienphase.NachrichtVorbereiten
                    or Fb2EinfachQsoBedienphase.Sendebereit
                    or Fb2EinfachQsoBedienphase.WartetAufAntwort
                    or Fb2EinfachQsoBedienphase.Bestaetigt,
                $"{qsoAblauf.Status} {qsoAblauf.Detail}",
                qsoAblauf.NaechsteAktion)
        };

        var blocker = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");

        // Maps false to "Sperre" and prefixes the evidence with "Sperre: ", so every failing area
        // is a blocker.
        Fb2ZweiStationenPraxisblockPunkt PraxisblockPunkt(
            string nummer,
            string bereich,
            bool punktOk,
            string nachweis,
            string naechsteAktion)
            => new(
                nummer,
                bereich,
                punktOk ? "OK" : "Sperre",
                punktOk ? nachweis : $"Sperre: {nachweis}",
                naechsteAktion);

        var istBereit = blocker is null;
        // The null-forgiving operator holds because istBereit is false only when a blocker was
        // found.
        var status = istBereit
            ? "FB2-Praxisblock bereit."
            : $"FB2-Praxisblock gesperrt: {blocker!.Bereich}.";
        // Example: if the hardware path and the QSO phase both fail, Detail reads "3/5
        // Praxisbereiche bereit.", while the status names only the first blocker,
        // "FT-991A-Hardwarepfad".
        var detail =
            $"{versuch.StationA} -> {versuch.StationB}: {punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Praxisbereiche bereit. " +
            "Der Nutzer reiht nur ein; TX, RX-Rückkehr, OK/Wiederholen und Nachweis laufen über die Automatik.";
        var naechsteAktion = blocker?.NaechsteAktion
            ?? "Einen Auftrag in die Warteschlange legen, Automatiklauf beobachten und danach QSO-/Feldnachweis sichern.";

        return new Fb2ZweiStationenPraxisblock(istBereit, status, detail, naechsteAktion, punkte);
    }

    /// <summary>
    /// Final gate before the practical test, built from seven points that are each "OK" or
    /// "Sperre". The first "Sperre" in array order names the status and the next action.
    /// Praxisstart and Automatikablauf have the result types of BewertePraxisstart and
    /// BewerteAutomatikablauf, and all four inputs are required.
    /// </summary>
    public static Fb2ZweiStationenPraxistestBereitschaft BewertePraxistestBereitschaft(
        Fb2ZweiStationenPraxistestLage lage)
    {
        ArgumentNullException.ThrowIfNull(lage);
        ArgumentNullException.ThrowIfNull(lage.Versuch);
        ArgumentNullException.ThrowIfNull(lage.Praxisstart);
        ArgumentNullException.ThrowIfNull(lage.Hardwarepfad);
        ArgumentNullException.ThrowIfNull(lage.Automatikablauf);

        // Point 02 needs both the confirmation flag and Praxisstart.IstBereit. Point 05 needs the
        // hardware path, the automation result and RxNachTxAutomatisch, so a ready automation
        // result alone is not enough.
        var punkte = new[]
        {
            Punkt(
                "01",
                "Versuchsdaten",
                !string.IsNullOrWhiteSpace(lage.Versuch.StationA)
                && !string.IsNullOrWhiteSpace(lage.Versuch.StationB)
                && !lage.Versuch.StationA.Equals(lage.Versuch.StationB, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrWhiteSpace(lage.Versuch.Frequenz)
                && !string.IsNullOrWhiteSpace(lage.Versuch.Betriebsart)
                && !string.IsNullOrWhiteSpace(lage.Versuch.ModusKurzname)
                && lage.TestleitungBestaetigt,
                $"{BereinigeText(lage.Versuch.StationA, "Station A")} -> {BereinigeText(lage.Versuch.StationB, "Station B")}, {BereinigeText(lage.Versuch.Frequenz, "Frequenz offen")}, {BereinigeText(lage.Versuch.Betriebsart, "Profil offen")}, Modus {BereinigeText(lage.Versuch.ModusKurzname, "offen")}.",
                "Stationspaar, Frequenz, Profil, Modus, Leistung, Rollen und Abbruchregel laut bestätigen."),
            Punkt(
                "02",
                "Gleichstand",
                lage.GleicheVersionFrequenzProfilModusBestaetigt && lage.Praxisstart.IstBereit,
                lage.Praxisstart.Detail,
                lage.Praxisstart.NaechsteAktion),
            Punkt(
                "03",
                "RX und Kanalwache",
                lage.RxUndKanalwacheBeiderStationenAktiv,
                "Audio-RX, FB2-Dauer-RX, Kanalprüfung und FB2-/FB2L-Horchfenster laufen auf beiden Stationen.",
                "RX, Kanalprüfung und Horchfenster auf beiden Stationen starten."),
            Punkt(
                "04",
                "Station A Warteschlange",
                lage.GenauEinNutzauftragStationA && lage.NurWarteschlangeKeinManuellerTx,
                "Station A hat genau einen FB2-Nutzauftrag; der Nutzer sendet nur in die Warteschlange.",
                "Doppelte Nutzaufträge entfernen und manuelle PTT/Sendetaste weglassen."),
            Punkt(
                "05",
                "Automatischer TX/RX-Pfad",
                lage.Hardwarepfad.IstBereit && lage.Automatikablauf.IstBereit && lage.RxNachTxAutomatisch,
                $"{lage.Hardwarepfad.Detail} {lage.Automatikablauf.Detail}",
                "FT-991A-Hardwarepfad, Sendeautomatik und RX-Rückkehr nach TX vollständig bereitstellen."),
            Punkt(
                "06",
                "Station B Auto-OK",
                lage.StationBAutoOkBereit,
                "Station B kann OK oder Wiederholen automatisch über die Warteschlange vorbereiten.",
                "Auto-OK auf Station B prüfen und Antwort nicht manuell senden."),
            Punkt(
                "07",
                "Protokoll und Feldnachweis",
                lage.FeldprotokollAktiv && lage.FeldnachweisNachOkSpeicherbereit,
                "QSO-Protokoll ist aktiv; nach passendem OK kann ein Nachbar-Feldnachweis gespeichert werden.",
                "Feldtestprotokoll aktivieren und Feldnachweis erst nach passendem Paket/OK sichern.")
        };

        var blocker = punkte.FirstOrDefault(punkt => punkt.Status == "Sperre");

        // Maps false to "Sperre", so any failing point blocks the test and its next action is the
        // one suggested.
        Fb2ZweiStationenPraxistestPunkt Punkt(
            string nummer,
            string bereich,
            bool ok,
            string nachweis,
            string naechsteAktion)
            => new(
                nummer,
                bereich,
                ok ? "OK" : "Sperre",
                ok ? nachweis : $"Sperre: {nachweis}",
                naechsteAktion);

        var istBereit = blocker is null;
        var status = istBereit
            ? "FB2-Zwei-Stationen-Praxistest startbereit."
            : $"FB2-Zwei-Stationen-Praxistest gesperrt: {blocker!.Bereich}.";
        // The count covers all seven points; for example, "6/7 Praxispunkte bereit." when only the
        // protocol point fails.
        var detail =
            $"{punkte.Count(punkt => punkt.Status == "OK")}/{punkte.Length} Praxispunkte bereit. " +
            $"{lage.Versuch.StationA} -> {lage.Versuch.StationB}: Nutzer reiht nur ein; Sendeautomatik, Auto-OK, RX-Rückkehr und Nachweis laufen geführt.";
        var naechsteAktion = blocker?.NaechsteAktion
            ?? "Station A reiht genau einen Auftrag ein; beide Stationen beobachten RX, Auto-OK und Nachweis.";

        return new Fb2ZweiStationenPraxistestBereitschaft(
            istBereit,
            status,
            detail,
            naechsteAktion,
            punkte);
    }

    /// <summary>
    /// Accepts "bereit", "OK" and "bestätigt" in any letter case; "offen" and any other text count
    /// as not ready. A null status throws, because Equals is called on it.
    /// </summary>
    private static bool IstNachweisBereit(string status)
        => status.Equals("bereit", StringComparison.OrdinalIgnoreCase)
           || status.Equals("OK", StringComparison.OrdinalIgnoreCase)
           || status.Equals("bestätigt", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches the step number as an exact string. Any number outside "1" to "7", including "01",
    /// falls back to the step's Anweisung.
    /// </summary>
    private static string ErzeugePflichtnachweis(Fb2ZweiStationenFunkversuchSchritt schritt)
        => schritt.Nummer switch
        {
            "1" => "Stationspaar, Frequenz, Leistung, Modus und Abbruchwort laut bestätigt.",
            "2" => "RX beider Stationen aktiv; Kanal- und FB2-/FB2L-Horchfenster vor TX laufen.",
            "3" => "Einziger FB2-Nutzauftrag mit Sequenz, Modus, Warteschlangenzeit und ohne manuelle Sendetaste notiert.",
            "4" => "Station A hat TX nur über Sendeautomatik nach Kanal-, Horchfenster-, Audio- und PTT-Prüfung ausgeführt.",
            "5" => "Station B hat Zielrufzeichen, Sequenz, Modus, CRC, Text und Auto-OK/Wiederholen bewertet.",
            "6" => "Station B hat genau eine OK- oder Wiederholen-Antwort über die Sendeautomatik abgearbeitet.",
            "7" => "Station A hat Antwort oder Wiederholung zugeordnet und QSO-/Feldtestprotokoll gesichert.",
            _ => schritt.Anweisung
        };

    /// <summary>
    /// Returns the trimmed text, or ersatz when the text is null, empty or whitespace; ersatz
    /// itself is returned unchanged. Example: "  USB " gives "USB", while "   " gives ersatz.
    /// </summary>
    private static string BereinigeText(string text, string ersatz)
    {
        var bereinigt = (text ?? string.Empty).Trim();
        return string.IsNullOrWhiteSpace(bereinigt) ? ersatz : bereinigt;
    }

    /// <summary>
    /// True only when the left side is non-blank and both sides are equal after trimming, ignoring
    /// case. The empty replacement makes blanks compare as "", and the left-side check stops two
    /// blank values from matching.
    /// </summary>
    private static bool StimmenUeberein(string links, string rechts)
    {
        var bereinigtLinks = BereinigeText(links, string.Empty);
        var bereinigtRechts = BereinigeText(rechts, string.Empty);
        return !string.IsNullOrWhiteSpace(bereinigtLinks)
               && bereinigtLinks.Equals(bereinigtRechts, StringComparison.OrdinalIgnoreCase);
    }
}
