/*
 * Builds the entries of the field-test export, one `FunkbrueckeFeldtestExportQuelle` per area,
 * each holding a fixed title, a status, a short summary, a detail line and a next action. Most
 * methods run one `Erzeuge…` builder and copy its status, summary and next action, then join its
 * check points into the detail line with " · ". The multi-station method and the test-mode method
 * instead work out the status, summary and next action here from their lists. No method takes
 * another's result: each calls the builders it needs again, so several methods repeat the same
 * input and radio-data checks.
 */
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Combines the multi-station evaluations into a single export entry: counts per overall
    /// status, a worst-wins status, and the first open case's next action.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeMehrstationsExportQuelle()
    {
        var bewertungen = ErzeugeMehrstationsBewertungen();
        // The four counts compare without regard to case, and only against these four words. An
        // evaluation with any other status falls into none of them, so the counts need not add up
        // to `bewertungen.Count`.
        var abgeschlossen = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase));
        var warnungen = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("Warnung", StringComparison.OrdinalIgnoreCase));
        var sperren = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("Sperre", StringComparison.OrdinalIgnoreCase));
        var offen = bewertungen.Count(bewertung => bewertung.Gesamtstatus.Equals("offen", StringComparison.OrdinalIgnoreCase));
        // Any lock makes the whole entry "Sperre"; otherwise any warning or open case makes it
        // "Warnung". Example: 3 OK, 0 Sperre, 0 Warnung, 1 offen gives "Warnung". An empty list
        // gives all zeros and so "OK".
        var status = sperren > 0
            ? "Sperre"
            : warnungen > 0 || offen > 0
                ? "Warnung"
                : "OK";
        // Takes the first evaluation in list order whose status is not OK. The default text
        // applies when there is no such evaluation or when its `NaechsteAktion` is null.
        var naechsteAktion = bewertungen.FirstOrDefault(bewertung => !bewertung.Gesamtstatus.Equals("OK", StringComparison.OrdinalIgnoreCase))
            ?.NaechsteAktion
            ?? "Mehrstations-Nachweise mit dem Feldtestbericht exportieren.";
        // Example: 4 evaluations, 2 OK, 1 warning, 0 locks, 1 open gives "2/4 Fall/Fälle
        // abgeschlossen, 1 Warnung(en), 0 Sperre(n), 1 offen.".
        var kurzfassung = $"{abgeschlossen}/{bewertungen.Count} Fall/Fälle abgeschlossen, {warnungen} Warnung(en), {sperren} Sperre(n), {offen} offen.";
        var details = string.Join(
            " · ",
            bewertungen.Select(FormatiereMehrstationsExportDetail));

        return new FunkbrueckeFeldtestExportQuelle(
            "Mehrstations-Testfälle",
            status,
            kurzfassung,
            details,
            naechsteAktion);
    }

    /// <summary>
    /// Formats one evaluation for the detail line. If the case number is numeric, the ":00" format
    /// pads it to at least two digits, so 7 becomes "07".
    /// </summary>
    private static string FormatiereMehrstationsExportDetail(FunkbrueckeMehrstationsFeldtestBewertung bewertung)
    {
        // Without a stored result, only the number, name and overall status are written, along
        // with a note that no result is stored. The later lines read `Ergebnis` members, so this
        // return must come first.
        if (bewertung.Ergebnis is null)
        {
            return $"{bewertung.Fall.Nummer:00} {bewertung.Fall.Name}: {bewertung.Gesamtstatus}, kein gespeichertes Ergebnis";
        }

        // A deviation that is null, empty or only whitespace is reported as "keine Abweichung";
        // any other deviation is trimmed. Observation and evidence go into the text unchanged.
        var abweichung = string.IsNullOrWhiteSpace(bewertung.Ergebnis.Abweichung)
            ? "keine Abweichung"
            : bewertung.Ergebnis.Abweichung.Trim();
        var erfolg = bewertung.Ergebnis.ErfolgBestaetigt
            ? "Erfolg bestätigt"
            : "Erfolg offen";

        return $"{bewertung.Fall.Nummer:00} {bewertung.Fall.Name}: {bewertung.Gesamtstatus}, {erfolg}, Beobachtung: {bewertung.Ergebnis.Beobachtung}, Nachweis: {bewertung.Ergebnis.Nachweis}, Abweichung: {abweichung}";
    }

    /// <summary>
    /// The traffic-light helper derives status, summary and next action from the checkpoints. Here
    /// the checkpoints only feed the "area: status" detail list.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaExportQuelle()
    {
        var checkpunkte = ErzeugeFeldtestBetaCheckpunkte();
        var ampel = FunkbrueckeFeldtestBeta.ErzeugeAmpel(checkpunkte);
        var details = string.Join(" · ", checkpunkte.Select(punkt => punkt.Bereich + ": " + punkt.Status));

        return new FunkbrueckeFeldtestExportQuelle(
            "Mehrstations-Beta",
            ampel.Status,
            ampel.Kurzfassung,
            details,
            ampel.NaechsteAktion);
    }

    /// <summary>
    /// Combines the radio-trace check with its rework items. The detail line holds one part per
    /// trace, then a single rework section.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFunkdatenExportQuelle()
    {
        var pruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        var details = string.Join(
            " · ",
            pruefung.Spuren.Select(spur => $"{spur.FallNummer:00} {spur.FallName}: {spur.Status}, {spur.Befund}"));
        // With no rework items, a fixed sentence is written. Otherwise each item lists its case
        // number, required field, processing status, release status and next action.
        var nacharbeitDetails = pruefung.Nacharbeiten.Count == 0
            ? "Nacharbeit: keine offenen Pflichtfelder."
            : "Nacharbeit: " + string.Join(
                " · ",
                pruefung.Nacharbeiten.Select(nacharbeit => $"{nacharbeit.FallNummer:00} {nacharbeit.Pflichtfeld}: {nacharbeit.Bearbeitungsstatus}, {nacharbeit.Freigabestatus}, {nacharbeit.NaechsteAktion}"));

        // The rework section is always appended after a separator, so it appears even when
        // everything passed.
        return new FunkbrueckeFeldtestExportQuelle(
            "Echte Funkspuren",
            pruefung.Status,
            pruefung.Kurzfassung,
            details + " · " + nacharbeitDetails,
            pruefung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaNachweisPaketExportQuelle()
    {
        // Passes null as the first argument. The start-check and test-mode exports pass the
        // collected input there instead, so this package is built without it.
        var paket = ErzeugeFeldtestBetaNachweisPaket(null, ErzeugeFeldtestBetaFunkdatenPruefung());
        var details = string.Join(" · ", paket.Eintraege.Select(eintrag => $"{eintrag.Name}: {eintrag.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Nachweispaket",
            paket.Status,
            paket.Kurzfassung,
            details,
            paket.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartcheckExportQuelle()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        // The evidence package is built from the same input that the start check then receives.
        // This keeps the two steps on one input snapshot within this call.
        var nachweisPaket = ErzeugeFeldtestBetaNachweisPaket(
            eingang,
            ErzeugeFeldtestBetaFunkdatenPruefung());
        // Null is passed as the third argument of the start check, both here and in the test-mode
        // export.
        var startcheck = ErzeugeFeldtestBetaStartcheck(eingang, nachweisPaket, null);
        var details = string.Join(
            " · ",
            startcheck.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Startcheck",
            startcheck.Status,
            startcheck.Kurzfassung,
            details,
            startcheck.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaTechnischeStartfreigabeExportQuelle()
    {
        var freigabe = ErzeugeFeldtestBetaTechnischeStartfreigabe();
        var details = string.Join(
            " · ",
            freigabe.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}, {punkt.Befund}"));

        // The last recorded lock comes before the per-point "area: status, finding" list in the
        // detail text.
        return new FunkbrueckeFeldtestExportQuelle(
            "Technische Startfreigabe",
            freigabe.Status,
            freigabe.Kurzfassung,
            freigabe.LetzteSperre + " · " + details,
            freigabe.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaTechnikVorstartProbelaufExportQuelle()
    {
        // Null is passed to the dry-run builder. The first lock is placed before the numbered step
        // list, which shows each step's simulation text.
        var probelauf = ErzeugeFeldtestBetaTechnikVorstartProbelauf(null);
        var details = string.Join(
            " · ",
            probelauf.Schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Bereich}: {schritt.Status}, {schritt.Simulation}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Technik-Vorstart-Probelauf",
            probelauf.Status,
            probelauf.Kurzfassung,
            probelauf.ErsteSperre + " · " + details,
            probelauf.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaWiederaufnahmeExportQuelle()
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        // The resume check uses only the freshly collected input; its points are listed as "area:
        // status".
        var wiederaufnahme = FunkbrueckeFeldtestBeta.ErzeugeWiederaufnahmePruefung(eingang);
        var details = string.Join(
            " · ",
            wiederaufnahme.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Wiederaufnahme",
            wiederaufnahme.Status,
            wiederaufnahme.Kurzfassung,
            details,
            wiederaufnahme.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartpaketExportQuelle()
    {
        var startpaket = ErzeugeFeldtestBetaStartpaket();
        var details = string.Join(" · ", startpaket.Eintraege.Select(eintrag => $"{eintrag.Bereich}: {eintrag.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Startpaket",
            startpaket.Status,
            startpaket.Kurzfassung,
            details,
            startpaket.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldteamExportQuelle()
    {
        var checkliste = ErzeugeFeldtestBetaFeldteamCheckliste();
        // The team notes are added after the checklist points. Each of the four fields goes
        // through `BereinigeFeldtestText` with "offen" as the second argument.
        var notizen = ErzeugeFeldteamNotizen();
        var details = string.Join(
            " · ",
            checkliste.Checkpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}")
                .Concat(new[]
                {
                    "Teilnehmer: " + BereinigeFeldtestText(notizen.TeilnehmerBestaetigung, "offen"),
                    "Standort: " + BereinigeFeldtestText(notizen.Standort, "offen"),
                    "Antenne: " + BereinigeFeldtestText(notizen.Antenne, "offen"),
                    "Testfreigabe: " + BereinigeFeldtestText(notizen.Testfreigabe, "offen")
                }));

        return new FunkbrueckeFeldtestExportQuelle(
            "Feldteam-Checkliste",
            checkliste.Status,
            checkliste.Kurzfassung,
            details,
            checkliste.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaReleasecheckExportQuelle()
    {
        var releasecheck = ErzeugeFeldtestBetaReleasecheck();
        var details = string.Join(" · ", releasecheck.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Releasecheck",
            releasecheck.Status,
            releasecheck.Kurzfassung,
            details,
            releasecheck.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaSperrenAufloesungExportQuelle()
    {
        var pruefung = ErzeugeFeldtestBetaFunkdatenPruefung();
        // Resolving the locks takes a new release check and the radio-data check. Each entry shows
        // its current status next to its automatic status.
        var sperrenAufloesung = FunkbrueckeFeldtestBeta.ErzeugeSperrenAufloesung(
            ErzeugeFeldtestBetaReleasecheck(),
            pruefung);
        var details = string.Join(
            " · ",
            sperrenAufloesung.Eintraege.Select(eintrag => $"{eintrag.Bereich}: {eintrag.AktuellerStatus}, {eintrag.Automatikstatus}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Sperrenauflösung",
            sperrenAufloesung.Status,
            sperrenAufloesung.Kurzfassung,
            details,
            sperrenAufloesung.NaechsteAktion);
    }

    /// <summary>
    /// Rebuilds the input, evidence package and start check in the same order as the start-check
    /// export, then creates the guided test steps. When `startfreigabeKoppeln` is true, the steps
    /// are linked to the field-trial start release before the status is worked out.
    /// </summary>
    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaTestmodusExportQuelle(bool startfreigabeKoppeln)
    {
        var eingang = ErzeugeFeldtestBetaEingang();
        var nachweisPaket = ErzeugeFeldtestBetaNachweisPaket(
            eingang,
            ErzeugeFeldtestBetaFunkdatenPruefung());
        var startcheck = ErzeugeFeldtestBetaStartcheck(
            eingang,
            nachweisPaket,
            null);
        var schritte = FunkbrueckeFeldtestBeta.ErzeugeTestmodus(
            eingang,
            startcheck,
            nachweisPaket);
        if (startfreigabeKoppeln)
        {
            // The linked list replaces `schritte`, so status, details, count and next action all
            // use the linked steps.
            schritte = FunkbrueckeFeldtestBeta.VerknuepfeTestmodusMitStartfreigabe(
                schritte,
                ErzeugeFeldtestBetaFeldversuchsStartfreigabe(null));
        }

        // The overall status comes from `StrengsterFeldtestStatus` over every step status. Unlike
        // most exports here, the summary is built in this method, for example "5 geführte
        // Schritt(e), Status Warnung.".
        var status = StrengsterFeldtestStatus(schritte.Select(schritt => schritt.Status));
        var details = string.Join(
            " · ",
            schritte.Select(schritt => $"{schritt.Nummer:00} {schritt.Phase}: {schritt.Status}"));
        // Uses the same rule as the multi-station export: the next action of the first step whose
        // status is not OK, or the fixed default when none exists or its action is null.
        var naechsteAktion = schritte.FirstOrDefault(schritt => !schritt.Status.Equals("OK", StringComparison.OrdinalIgnoreCase))
            ?.NaechsteAktion
            ?? "Geführten Mehrstations-Testmodus mit Station A/B/C starten.";

        return new FunkbrueckeFeldtestExportQuelle(
            "Mehrstations-Testmodus",
            status,
            $"{schritte.Count} geführte Schritt(e), Status {status}.",
            details,
            naechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchDurchlaufExportQuelle()
    {
        var durchlauf = ErzeugeFeldtestBetaFeldversuchDurchlauf();
        var details = string.Join(" · ", durchlauf.Punkte.Select(punkt => $"{punkt.Phase}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Feldversuch-Durchlauf",
            durchlauf.Status,
            durchlauf.Kurzfassung,
            details,
            durchlauf.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaV090OrganisationscheckExportQuelle()
    {
        var organisationscheck = ErzeugeFeldtestBetaV090Organisationscheck();
        var details = string.Join(" · ", organisationscheck.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.0-Organisationscheck",
            organisationscheck.Status,
            organisationscheck.Kurzfassung,
            details,
            organisationscheck.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartmappeExportQuelle()
    {
        var startmappe = ErzeugeFeldtestBetaStartmappe();
        var details = string.Join(" · ", startmappe.Eintraege.Select(eintrag => $"{eintrag.Bereich}: {eintrag.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "v0.9.0-Startmappe",
            startmappe.Status,
            startmappe.Kurzfassung,
            details,
            startmappe.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartmappenGegenpruefungExportQuelle()
    {
        // The cross-check is built with null as its argument; its points are listed as "area:
        // status".
        var gegenpruefung = ErzeugeFeldtestBetaStartmappenGegenpruefung(null);
        var details = string.Join(" · ", gegenpruefung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        return new FunkbrueckeFeldtestExportQuelle(
            "Startmappen-Gegenprüfung",
            gegenpruefung.Status,
            gegenpruefung.Kurzfassung,
            details,
            gegenpruefung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartentscheidungExportQuelle()
    {
        var startentscheidung = ErzeugeFeldtestBetaStartentscheidung();
        var details = string.Join(" · ", startentscheidung.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        // The detail text starts with the decision, its reasoning, the technical start release,
        // the next manual step and the required evidence, and ends with the check-point list.
        return new FunkbrueckeFeldtestExportQuelle(
            "Beta-Startentscheidung",
            startentscheidung.Status,
            startentscheidung.Kurzfassung,
            $"{startentscheidung.Entscheidung} · {startentscheidung.FreigabeBegruendung} · Technik: {startentscheidung.TechnischeStartfreigabe} · Nächster Handgriff: {startentscheidung.NaechsterHandgriff} · Benötigter Nachweis: {startentscheidung.BenoetigterNachweis} · {details}",
            startentscheidung.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaStartprotokollExportQuelle()
    {
        // The protocol builder gets null. Its ready-made protocol line serves directly as the
        // detail text, without joining any list.
        var startprotokoll = ErzeugeFeldtestBetaStartprotokoll(null);

        return new FunkbrueckeFeldtestExportQuelle(
            "Testleiter-Startprotokoll",
            startprotokoll.Status,
            startprotokoll.Kurzfassung,
            startprotokoll.Protokollzeile,
            startprotokoll.NaechsteAktion);
    }

    private FunkbrueckeFeldtestExportQuelle ErzeugeBetaFeldversuchsStartfreigabeExportQuelle()
    {
        var startfreigabe = ErzeugeFeldtestBetaFeldversuchsStartfreigabe(null);
        var details = string.Join(" · ", startfreigabe.Pruefpunkte.Select(punkt => $"{punkt.Bereich}: {punkt.Status}"));

        // The start time is placed before the check-point list, which lets a reader of the export
        // see it first.
        return new FunkbrueckeFeldtestExportQuelle(
            "Feldversuchs-Startfreigabe",
            startfreigabe.Status,
            startfreigabe.Kurzfassung,
            "Startzeit " + startfreigabe.Startzeit + " · " + details,
            startfreigabe.NaechsteAktion);
    }
}
