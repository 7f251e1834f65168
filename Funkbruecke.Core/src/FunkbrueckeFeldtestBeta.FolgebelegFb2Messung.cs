/*
 * Builds a chain of passive FB2 lab evaluations for a follow-up record and turns each stage into a
 * report section. Data moves in a fixed order: return-flow points become measurement-preparation
 * points, those become measurement-return points with a measurement status, the counts of those
 * feed a lab traffic light, the light feeds a field-run start check, and the check is coupled to
 * an existing start protocol. Each stage takes only the previous stage's result, so callers must
 * run them in that order. The first three stages derive status the same way: Sperre if anything is
 * blocked, else Warnung if anything is open, else OK. The decision strings produced by the start
 * check are matched literally by switch expressions further down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern
{
    public static partial class FunkbrueckeFeldtestBeta
    {
        /// <summary>
        /// Verbindet den passiven Rücklauf des eingefrorenen Folgebelegs mit FB2-Profil, Betriebsmodus
        /// und Airtime-Schätzung. Die Ausgabe ist nur Laborvorbereitung: keine produktive FB2-Freigabe.
        /// </summary>
        public static FunkbrueckeBetaFolgebelegFb2Messvorbereitung ErzeugeFolgebelegFb2Messvorbereitung(
            FunkbrueckeBetaFolgebelegNachversuchRuecklauf ruecklauf,
            Fb2Betriebsprofil betriebsprofil = Fb2Betriebsprofil.SsbSchmal,
            string testNutzlast = "FB2-Feldlauf-Messbezug")
        {
            // With no active step or no points, this returns an OK result with the active flag
            // false, zero counts and an empty point array. The next stage checks exactly this flag
            // and emptiness to take its own early exit.
            if (!ruecklauf.HatAktivenSchritt || ruecklauf.Punkte.Count == 0)
            {
                return new FunkbrueckeBetaFolgebelegFb2Messvorbereitung(
                    "OK",
                    false,
                    0,
                    0,
                    0,
                    "FB2-Messvorbereitung: keine Rücklaufpunkte zu beobachten.",
                    "FB2 bleibt Labor; Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                    Array.Empty<FunkbrueckeBetaFolgebelegFb2Messpunkt>());
            }

            // Looked up once, outside the loop, because every point shows the same profile name
            // and bandwidth limit, and the summary repeats the profile name.
            var profilDefinition = Fb2BetriebsprofilKatalog.Hole(betriebsprofil);
            var punkte = ruecklauf.Punkte
                .Select(punkt =>
                {
                    // The mode is chosen per point from the point and the selected profile, so
                    // points in one preparation can end up with different modes, bandwidths and
                    // airtimes.
                    var modus = Fb2MessmodusFuerRuecklaufpunkt(punkt, betriebsprofil);
                    var modusDefinition = Fb2ModusKatalog.Hole(modus);
                    // The airtime is estimated for a text made of the test payload, the phase and
                    // the follow-up target, so longer phase or target text feeds a longer text to
                    // the estimator. Only the seconds are kept.
                    var airtime = Fb2AirtimeSchaetzer.SchaetzeText($"{testNutzlast}: {punkt.Phase} {punkt.FolgebelegZiel}", modus, 24, 96);
                    return new FunkbrueckeBetaFolgebelegFb2Messpunkt(
                        punkt.Nummer,
                        punkt.Phase,
                        punkt.Ruecklaufstatus,
                        Fb2MesszielFuerRuecklaufpunkt(punkt),
                        $"{profilDefinition.AnzeigeName}, Grenze {profilDefinition.MaximaleBandbreiteHz:N0} Hz",
                        modusDefinition.AnzeigeName,
                        modusDefinition.GeschaetzteBandbreiteHz,
                        airtime.Sekunden,
                        Fb2MessregelFuerRuecklaufpunkt(punkt),
                        "Sperre: keine produktive FB2-Aussendung, keine automatische RX-Umschaltung; FB1/Mesh bleibt der Funkpfad.",
                        Fb2NaechsteAktionFuerRuecklaufpunkt(punkt, modusDefinition));
                })
                .ToArray();

            // Blocked points also count as open here, because anything other than erledigt is
            // open. Example: statuses erledigt, offen, blockiert give 2 open and 1 blocked, and
            // therefore status Sperre.
            var offenePunkte = punkte.Count(punkt => punkt.Ruecklaufstatus != "erledigt");
            // Counted on the input points. Each measurement point copies its status string from
            // these, so both counts read identical values.
            var blockiertePunkte = ruecklauf.Punkte.Count(punkt => punkt.Ruecklaufstatus == "blockiert");
            var status = blockiertePunkte > 0 ? "Sperre" : offenePunkte > 0 ? "Warnung" : "OK";
            // The first blocked point wins; otherwise the first point that is not erledigt.
            // Blocked points appear twice in the concatenation, which is harmless because only the
            // first element is taken. The result is null when every point is erledigt.
            var hauptpunkt = punkte
                .Where(punkt => punkt.Ruecklaufstatus == "blockiert")
                .Concat(punkte.Where(punkt => punkt.Ruecklaufstatus != "erledigt"))
                .FirstOrDefault();
            // Without a main point a fixed closing text is used; otherwise the main point's phase
            // prefixes that point's own next action.
            var naechsteAktion = hauptpunkt is null
                ? "FB2-Messwerte als Laborvergleich zum Nachversuch sichern; produktiven Pfad weiter bei FB1/Mesh belassen."
                : $"{hauptpunkt.Phase}: {hauptpunkt.NaechsteAktion}";

            // The third argument is the total number of points, not the number of finished ones.
            return new FunkbrueckeBetaFolgebelegFb2Messvorbereitung(
                status,
                true,
                punkte.Length,
                offenePunkte,
                blockiertePunkte,
                $"FB2-Messvorbereitung: {punkte.Length} Messpunkt(e), {offenePunkte} offen, Profil {profilDefinition.AnzeigeName}, keine produktive FB2-Freigabe.",
                naechsteAktion,
                punkte);
        }

        /// <summary>
        /// Each point becomes one segment joined by middle dots. The number is padded to two digits
        /// (3 becomes 03), the bandwidth gets group separators, and the airtime has one decimal.
        /// </summary>
        public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MessvorbereitungBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2Messvorbereitung messvorbereitung)
        {
            var details = messvorbereitung.Punkte.Count == 0
                ? "Keine FB2-Messvorbereitung nötig."
                : string.Join(" · ", messvorbereitung.Punkte.Select(punkt =>
                    $"{punkt.Nummer:00} {punkt.Phase} {punkt.Ruecklaufstatus}: {punkt.Messziel}, Modus {punkt.EmpfohlenerModus}, Breite {punkt.SignalbreiteHz:N0} Hz, Airtime {punkt.GeschaetzteAirtimeSekunden:0.0} s, {punkt.Sicherheitssperre}"));

            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-Messvorbereitung",
                messvorbereitung.Status,
                messvorbereitung.Kurzfassung,
                details,
                messvorbereitung.NaechsteAktion);
        }

        /// <summary>
        /// Assigns each preparation point a measurement status and derives finding, usable
        /// evidence, risk and next action from it. The result is the input for
        /// ErzeugeFolgebelegFb2Laborampel.
        /// </summary>
        public static FunkbrueckeBetaFolgebelegFb2Messruecklauf ErzeugeFolgebelegFb2Messruecklauf(
            FunkbrueckeBetaFolgebelegFb2Messvorbereitung messvorbereitung)
        {
            // Uses the same early exit as the preparation: inactive, OK, zero counts and an empty
            // point array.
            if (!messvorbereitung.HatAktivenSchritt || messvorbereitung.Punkte.Count == 0)
            {
                return new FunkbrueckeBetaFolgebelegFb2Messruecklauf(
                    "OK",
                    false,
                    0,
                    0,
                    0,
                    "FB2-Messrücklauf: keine passiven Messpunkte auszuwerten.",
                    "FB2 bleibt Labor; Feldtestbericht, Exportpaket und Archiv unverändert sichern.",
                    Array.Empty<FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt>());
            }

            var punkte = messvorbereitung.Punkte
                .Select(punkt =>
                {
                    // Computed once per point and passed to the helpers below, so finding,
                    // evidence, risk and action all follow from the same status.
                    var messstatus = Fb2MessstatusFuerMesspunkt(punkt);
                    return new FunkbrueckeBetaFolgebelegFb2MessruecklaufPunkt(
                        punkt.Nummer,
                        punkt.Phase,
                        messstatus,
                        punkt.Messziel,
                        Fb2LaborbefundFuerMesspunkt(punkt, messstatus),
                        Fb2NutzbarerNachweisFuerMesspunkt(punkt, messstatus),
                        Fb2RisikoFuerMesspunkt(messstatus),
                        Fb2MessruecklaufNaechsteAktion(punkt, messstatus));
                })
                .ToArray();

            // Only the exact strings verwertbar, offen and blockiert are counted. A point with any
            // other status falls into none of the three counts.
            var verwertbare = punkte.Count(punkt => punkt.Messstatus == "verwertbar");
            var offene = punkte.Count(punkt => punkt.Messstatus == "offen");
            var blockierte = punkte.Count(punkt => punkt.Messstatus == "blockiert");
            var status = blockierte > 0 ? "Sperre" : offene > 0 ? "Warnung" : "OK";
            // Unlike the preparation stage, the fallback here matches offen exactly, so a point
            // with another status never becomes the main point.
            var hauptpunkt = punkte
                .Where(punkt => punkt.Messstatus == "blockiert")
                .Concat(punkte.Where(punkt => punkt.Messstatus == "offen"))
                .FirstOrDefault();
            var naechsteAktion = hauptpunkt is null
                ? "Verwertbare FB2-Laborwerte als Anlage sichern; FB1/Mesh-Nachweis bleibt maßgeblich."
                : $"{hauptpunkt.Phase}: {hauptpunkt.NaechsteAktion}";

            // The third argument is the usable count, not the point total; the total appears only
            // in the summary text.
            return new FunkbrueckeBetaFolgebelegFb2Messruecklauf(
                status,
                true,
                verwertbare,
                offene,
                blockierte,
                $"FB2-Messrücklauf: {punkte.Length} Messpunkt(e), {verwertbare} verwertbar, {offene} offen, {blockierte} blockiert, keine produktive FB2-Freigabe.",
                naechsteAktion,
                punkte);
        }

        /// <summary>
        /// Renders one segment per point, using the same two-digit numbering and middle-dot
        /// separator as the preparation section.
        /// </summary>
        public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2MessruecklaufBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2Messruecklauf messruecklauf)
        {
            var details = messruecklauf.Punkte.Count == 0
                ? "Keine FB2-Messrücklauf-Bewertung nötig."
                : string.Join(" · ", messruecklauf.Punkte.Select(punkt =>
                    $"{punkt.Nummer:00} {punkt.Phase} {punkt.Messstatus}: {punkt.Laborbefund}, Nachweis {punkt.NutzbarerNachweis}, Risiko {punkt.Risiko}"));

            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-Messrücklauf",
                messruecklauf.Status,
                messruecklauf.Kurzfassung,
                details,
                messruecklauf.NaechsteAktion);
        }

        /// <summary>
        /// Turns the measurement-return counts into a lab traffic light that states whether the FB2
        /// lab values may be attached to the report.
        /// </summary>
        public static FunkbrueckeBetaFolgebelegFb2Laborampel ErzeugeFolgebelegFb2Laborampel(
            FunkbrueckeBetaFolgebelegFb2Messruecklauf messruecklauf)
        {
            // Both flags are false and all counts are zero, but the reason list still holds two
            // fixed entries, so the report section built from it is never empty.
            if (!messruecklauf.HatAktivenSchritt || messruecklauf.Punkte.Count == 0)
            {
                return new FunkbrueckeBetaFolgebelegFb2Laborampel(
                    "OK",
                    false,
                    false,
                    0,
                    0,
                    0,
                    "keine FB2-Laboranlage nötig",
                    "FB2-Laborampel: keine passiven Messpunkte für eine Laboranlage vorhanden; keine produktive FB2-Freigabe.",
                    "FB1/Mesh-Nachweise wie geplant sichern; keinen FB2-Laboranhang erzwingen.",
                    new[]
                    {
                        "Kein passiver FB2-Messpunkt ist aktiv.",
                        "Diese Ampel bewertet nur Laboranlagen und verändert den produktiven FB1/Mesh-Funkpfad nicht."
                    });
            }

            // Complete means no blocked and no open points; the usable count plays no part. Status
            // and darfAlsBerichtanlageDienen depend on the same two counts, so all three agree:
            // status is OK exactly when the lab record is complete.
            var istVollstaendig = messruecklauf.BlockierteMesspunkte == 0 && messruecklauf.OffeneMesspunkte == 0;
            var status = messruecklauf.BlockierteMesspunkte > 0 ? "Sperre"
                : messruecklauf.OffeneMesspunkte > 0 ? "Warnung"
                : "OK";
            var laborlage = messruecklauf.BlockierteMesspunkte > 0 ? "Laboranlage blockiert"
                : messruecklauf.OffeneMesspunkte > 0 ? "Laboranlage unvollständig"
                : "Laboranlage vollständig";
            var darfAlsBerichtanlageDienen = status == "OK";
            // Recomputed from the points rather than from the counts: the first blocked point,
            // else the first open one.
            var hauptpunkt = messruecklauf.Punkte
                .Where(punkt => punkt.Messstatus == "blockiert")
                .Concat(messruecklauf.Punkte.Where(punkt => punkt.Messstatus == "offen"))
                .FirstOrDefault();
            // The counts line must stay first, because ErzeugeFolgebelegFb2FeldlaufStartpruefung
            // copies only Gruende[0] into its details.
            var gruende = new List<string>
            {
                $"Verwertbar {messruecklauf.VerwertbareMesspunkte}, offen {messruecklauf.OffeneMesspunkte}, blockiert {messruecklauf.BlockierteMesspunkte}.",
                darfAlsBerichtanlageDienen
                    ? "Alle passiven FB2-Messpunkte dürfen als Labor- und Berichtanlage zum erledigten FB1/Mesh-Rücklauf geführt werden."
                    : "Die FB2-Laboranlage ist noch nicht vollständig verwertbar und darf keinen FB1/Mesh-Nachweis ersetzen.",
                "Keine produktive FB2-Freigabe; TX, RX, Kanalwächter und Mesh-Nachweise bleiben bei FB1/Mesh."
            };

            if (hauptpunkt is not null)
            {
                // Appended last, so it never displaces the counts line at index 0.
                gruende.Add($"{hauptpunkt.Messstatus}: {hauptpunkt.Phase} - {hauptpunkt.Risiko}");
            }

            var naechsteAktion = hauptpunkt is null
                ? "FB2-Laboranlage an Bericht und Export hängen; produktive Freigabe weiter über FB1/Mesh führen."
                : $"{hauptpunkt.Phase}: {hauptpunkt.NaechsteAktion}";

            return new FunkbrueckeBetaFolgebelegFb2Laborampel(
                status,
                istVollstaendig,
                darfAlsBerichtanlageDienen,
                messruecklauf.VerwertbareMesspunkte,
                messruecklauf.OffeneMesspunkte,
                messruecklauf.BlockierteMesspunkte,
                laborlage,
                $"FB2-Laborampel: {laborlage}; {messruecklauf.VerwertbareMesspunkte} verwertbar, {messruecklauf.OffeneMesspunkte} offen, {messruecklauf.BlockierteMesspunkte} blockiert, keine produktive FB2-Freigabe.",
                naechsteAktion,
                gruende);
        }

        public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2LaborampelBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2Laborampel laborampel)
        {
            // Lists from ErzeugeFolgebelegFb2Laborampel always hold at least two entries, so for
            // those the joined branch is taken.
            var details = laborampel.Gruende.Count == 0
                ? "Keine FB2-Laborampel-Gründe vorhanden."
                : string.Join(" · ", laborampel.Gruende);

            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-Laborampel",
                laborampel.Status,
                laborampel.Kurzfassung,
                details,
                laborampel.NaechsteAktion);
        }

        /// <summary>
        /// Decides how the FB2 lab record relates to the next field run. Its status is only OK or
        /// Warnung, never Sperre, even when lab points are blocked.
        /// </summary>
        public static FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung ErzeugeFolgebelegFb2FeldlaufStartpruefung(
            FunkbrueckeBetaFolgebelegFb2Laborampel laborampel)
        {
            // All counts zero is exactly what the inactive traffic light reports. It leads to the
            // no-attachment decision with status OK.
            var keinAnhang = laborampel.VerwertbareMesspunkte == 0
                && laborampel.OffeneMesspunkte == 0
                && laborampel.BlockierteMesspunkte == 0;
            // The traffic light sets both flags from the same condition, so for lights from this
            // file this is true exactly when that light's status was OK.
            var darfMitfuehren = laborampel.IstVollstaendigeLaboranlage
                && laborampel.DarfAlsBerichtanlageDienen;

            var status = darfMitfuehren || keinAnhang ? "OK" : "Warnung";
            // The order of the tests sets precedence. Example: 2 usable, 1 open and 0 blocked is
            // neither empty nor complete and has no blocked points, so it gives FB2-Labor
            // nacharbeiten with status Warnung. With 1 blocked it would give FB2-Labor
            // zurückstellen.
            var entscheidung = keinAnhang
                ? "kein FB2-Laboranhang"
                : darfMitfuehren
                    ? "FB2-Laboranlage mitführen"
                    : laborampel.BlockierteMesspunkte > 0
                        ? "FB2-Labor zurückstellen"
                        : "FB2-Labor nacharbeiten";

            var feldlaufwirkung = darfMitfuehren
                ? "FB1/Mesh-Feldlauf bleibt erlaubt; FB2-Laborwerte dürfen als Anlage mitgeführt werden."
                : "FB1/Mesh-Feldlauf bleibt erlaubt; FB2-Laborwerte werden nicht als vollständige Anlage gewertet.";
            var details = new List<string>
            {
                $"Laborlage: {laborampel.Laborlage}.",
                $"Berichtanlage: {(laborampel.DarfAlsBerichtanlageDienen ? "ja" : "nein")}.",
                feldlaufwirkung,
                "Keine produktive FB2-Freigabe; vor TX zählen weiterhin Kanalwächter, FB1-Horchfenster und technische Startfreigabe."
            };

            // Only the first reason is copied. For a light from ErzeugeFolgebelegFb2Laborampel
            // that is the counts line, or, when the light is inactive, the line stating that no
            // point is active.
            if (laborampel.Gruende.Count > 0)
            {
                details.Add($"Laborgrund: {laborampel.Gruende[0]}");
            }

            // The decision strings are matched literally here and in
            // ErzeugeFolgebelegFb2StartprotokollKopplung. A decision renamed in only one place
            // falls to the default arm.
            var naechsteAktion = entscheidung switch
            {
                "FB2-Laboranlage mitführen" => "Laboranlage vor dem Start mit Bericht und Export verknüpfen; Feldlauf über FB1/Mesh starten.",
                "FB2-Labor zurückstellen" => "FB2-Laboranlage zurückstellen und den nächsten echten Feldlauf über FB1/Mesh führen; Laborblockade separat nacharbeiten.",
                "FB2-Labor nacharbeiten" => "Offene FB2-Laborpunkte passiv nacharbeiten und erst danach als Berichtanlage führen.",
                _ => "Ohne FB2-Laboranhang über FB1/Mesh fortfahren und echte Feldspuren sichern."
            };

            return new FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung(
                status,
                true,
                darfMitfuehren,
                entscheidung,
                feldlaufwirkung,
                $"FB2-Feldlauf-Startprüfung: {entscheidung}; FB1/Mesh-Feldlauf erlaubt, keine produktive FB2-Freigabe.",
                naechsteAktion,
                details);
        }

        public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2FeldlaufStartpruefungBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung startpruefung)
        {
            // The check built above always has at least four entries, so the joined branch is
            // taken for it.
            var details = startpruefung.Pruefpunkte.Count == 0
                ? "Keine FB2-Feldlauf-Startprüfung nötig."
                : string.Join(" · ", startpruefung.Pruefpunkte);

            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-Feldlauf-Startprüfung",
                startpruefung.Status,
                startpruefung.Kurzfassung,
                details,
                startpruefung.NaechsteAktion);
        }

        public static FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung ErzeugeFolgebelegFb2StartprotokollKopplung(
            FunkbrueckeBetaStartprotokoll startprotokoll,
            FunkbrueckeBetaFolgebelegFb2FeldlaufStartpruefung startpruefung)
        {
            // The start is blocked when the protocol is not released, when its status counts as
            // Sperre, or when the start check reports Fb1MeshFeldlaufErlaubt as false. The start
            // check built above always sets that flag to true, so the FB2 lab state never blocks
            // here.
            var startSperre = !startprotokoll.FeldversuchFreigegeben
                || IstSperre(startprotokoll.Status)
                || !startpruefung.Fb1MeshFeldlaufErlaubt;
            // Under a block, the protocol status is combined with Sperre. Otherwise it is combined
            // with the start check's status, which from ErzeugeFolgebelegFb2FeldlaufStartpruefung
            // is only OK or Warnung.
            var status = startSperre
                ? StrengsterStatus(startprotokoll.Status, "Sperre")
                : StrengsterStatus(startprotokoll.Status, startpruefung.Status);
            var binFreigegeben = !startSperre;
            // The default arm covers kein FB2-Laboranhang and any decision that does not match a
            // literal.
            var hinweisZeile = startpruefung.Entscheidung switch
                {
                    "FB2-Laboranlage mitführen" => "FB2-Laboranlage als Berichtanlage mitführen.",
                    "FB2-Labor zurückstellen" => "FB2-Laboranlage zurückstellen; Nacharbeit getrennt führen.",
                    "FB2-Labor nacharbeiten" => "FB2-Laboranlage nicht mitführen; offene Punkte passiv nacharbeiten.",
                    _ => "Keinen FB2-Laboranhang mitführen."
                }
                ;
            var feldlaufHinweis = $"Produktiver Funkpfad bleibt FB1/Mesh; {hinweisZeile} Keine produktive FB2-TX/RX-Freigabe.";
            var protokollzusatz = $"FB2-Laborhinweis: {startpruefung.Entscheidung}. {feldlaufHinweis}";
            // The FB2 addition is appended after the protocol's existing line with a middle dot,
            // so the original text stays intact at the front.
            var protokollzeile = $"{startprotokoll.Protokollzeile} · {protokollzusatz}";

            // Five entries, and only the last one changes with the block state.
            var pruefpunkte = new List<string>
            {
                $"Startprotokoll: Freigabe {startprotokoll.Freigabe}, Status {startprotokoll.Status}.",
                $"FB2-Entscheidung: {startpruefung.Entscheidung}.",
                $"Feldlaufansage: {feldlaufHinweis}",
                "Vor TX bleibt die Pflicht: Kanal frei prüfen und auf bekannte FB1-Rahmen horchen.",
                startSperre
                    ? "FB1/Mesh-Start ist durch das Startprotokoll noch nicht frei; FB2 ändert daran nichts."
                    : "FB1/Mesh-Start wird durch den FB2-Laborhinweis nicht blockiert."
            };

            var abschnittAktion = startSperre
                ? "FB2-Startprotokoll-Ergänzung vorbereitet; FB1/Mesh-Start wartet auf das Startprotokoll."
                : $"FB2-Startprotokoll-Ergänzung: {startpruefung.Entscheidung}; FB1/Mesh bleibt produktiv.";
            // While the start is blocked, the action ignores the FB2 decision entirely, because
            // the start protocol has to be cleared first.
            var naechsteAktion = startSperre
                ? "Startprotokoll/Feldversuchs-Startfreigabe klären; FB2-Hinweis danach mit vorlesen."
                : startpruefung.Entscheidung switch
                    {
                        "FB2-Laboranlage mitführen" => "FB2-Hinweis mit Startprotokoll vorlesen, Laboranlage als Berichtanlage mitführen und FB1/Mesh-Feldlauf starten.",
                        "FB2-Labor zurückstellen" => "FB2-Hinweis mit Startprotokoll vorlesen, Laboranlage zurückstellen und FB1/Mesh-Feldlauf starten.",
                        "FB2-Labor nacharbeiten" => "FB2-Hinweis mit Startprotokoll vorlesen, Laboranlage nacharbeiten und FB1/Mesh-Feldlauf starten.",
                        _ => "Startprotokoll ohne FB2-Laboranhang vorlesen und FB1/Mesh-Feldlauf starten."
                    };
            // The report action is the same text as the next action.
            var berichtAktion = naechsteAktion;

            return new FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung(
                status,
                binFreigegeben,
                startSperre,
                protokollzeile,
                protokollzusatz,
                feldlaufHinweis,
                abschnittAktion,
                berichtAktion,
                pruefpunkte);
        }

        public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeFolgebelegFb2StartprotokollKopplungBerichtAbschnitt(
            FunkbrueckeBetaFolgebelegFb2StartprotokollKopplung kopplung)
        {
            // The protocol addition always comes first, followed by the check points joined with
            // middle dots. The coupling built above always has five check points.
            var details = kopplung.Pruefpunkte.Count == 0
                ? kopplung.StartprotokollZusatz
                : $"{kopplung.StartprotokollZusatz} · {string.Join(" · ", kopplung.Pruefpunkte)}";

            return new FunkbrueckeFeldtestBerichtAbschnitt(
                "Folgebeleg-FB2-Startprotokoll-Ergänzung",
                kopplung.Status,
                kopplung.Kurzfassung,
                details,
                kopplung.NaechsteAktion);
        }
    }
}
