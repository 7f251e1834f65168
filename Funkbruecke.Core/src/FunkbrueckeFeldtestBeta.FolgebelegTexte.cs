/*
 * Turns the points of a field-test checklist into the German texts, statuses and priorities of the
 * follow-up document (Folgebeleg) workflow, plus one public builder for the start-protocol report
 * section. The workflow runs from the start check through recording and retrial feedback to
 * passive FB2 lab measurements. The methods shown keep no fields; each builds its result from the
 * record or strings passed in. Statuses move on as exact strings through a chain: recording status
 * Sperre, wartet or other becomes blockiert, wartet or übernahmebereit, then blockiert, bleibt
 * offen or erledigt, then blockiert, offen or verwertbar. Every switch compares literals, so a
 * renamed status falls into the default branch of the next stage.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

namespace Funkbruecke.Core.Kern;

public static partial class FunkbrueckeFeldtestBeta
{
    /// <summary>
    /// Without a multi-station target, every target-related field gets a fixed placeholder: status
    /// "wartet", no case number and "kein Mehrstationsziel". The prepared text and the evidence
    /// source pass through unchanged in both cases, so the point still shows what was prepared.
    /// With a target, status and next action come from the checklist point, and the case number is
    /// null if zielFall is null.
    /// </summary>
    private static FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt ErzeugeMehrstationsVorbereitungsPunkt(
        FunkbrueckeBetaFolgebelegFeldlaufAbhakpunkt punkt,
        FunkbrueckeMehrstationsFeldtestfall? zielFall,
        string zielBeschreibung,
        bool hatMehrstationsziel,
        string zielEingabefeld,
        string vorbereiteterText,
        string nachweisquelle)
    {
        return new FunkbrueckeBetaFolgebelegFeldlaufNachweisVorbereitungspunkt(
            punkt.Nummer,
            punkt.Abschnitt,
            hatMehrstationsziel ? punkt.Status : "wartet",
            hatMehrstationsziel ? zielFall?.Nummer : null,
            hatMehrstationsziel ? zielBeschreibung : "kein Mehrstationsziel",
            hatMehrstationsziel ? zielEingabefeld : "wartet",
            vorbereiteterText,
            nachweisquelle,
            hatMehrstationsziel ? punkt.NaechsteAktion : "Erst einen öffnungsfähigen Mehrstationsfall aus dem nächsten Funkarbeitspunkt wählen.");
    }

    /// <summary>
    /// Only a status that IstSperre reports as blocking gets rank 1. Otherwise index 0 becomes the
    /// next document and every later index becomes evidence; for example, index 2 with a
    /// non-blocking status gives "3 Nachweis". PrioritaetsRangFuerFolgebeleg reads back the leading
    /// digit.
    /// </summary>
    private static string PrioritaetFuerFolgebeleg(string status, int index)
    {
        if (IstSperre(status))
        {
            return "1 blockierend";
        }

        return index == 0 ? "2 nächster Beleg" : "3 Nachweis";
    }

    /// <summary>
    /// Only the first character decides the rank, so a text such as "12 x" would still rank 1. Any
    /// text without a leading 1, 2 or 3, including an empty string, ranks 9, behind all three known
    /// priorities.
    /// </summary>
    private static int PrioritaetsRangFuerFolgebeleg(string prioritaet)
    {
        if (prioritaet.StartsWith("1", StringComparison.OrdinalIgnoreCase)) return 1;
        if (prioritaet.StartsWith("2", StringComparison.OrdinalIgnoreCase)) return 2;
        if (prioritaet.StartsWith("3", StringComparison.OrdinalIgnoreCase)) return 3;
        return 9;
    }

    /// <summary>
    /// The "Fall" prefix matches the targets that ZielMehrstationsfallFuerLaufkartenschritt
    /// produces ("Fall 01", "Fall 02/03", "Fall 05"), and these become radio steps.
    /// "Startprotokoll" and "Bericht/Export" become documentation steps.
    /// </summary>
    private static string ArtFuerFolgebeleg(FunkbrueckeBetaVersuchslaufkarteFolgebeleg beleg)
    {
        return beleg.ZielMehrstationsfall.StartsWith("Fall", StringComparison.OrdinalIgnoreCase)
            ? "Funk"
            : "Dokumentation";
    }

    /// <summary>
    /// The test compares art exactly with "Funk"; any other value, including a differently cased
    /// one, gets the text without transmission.
    /// </summary>
    private static string VorDemStartFuerFolgebeleg(FunkbrueckeBetaVersuchslaufkarteFolgebeleg beleg, string art)
    {
        if (art == "Funk")
        {
            return "Vor TX " + beleg.ZielMehrstationsfall +
                   ": Horchfenster abwarten; nur ein gültiger FB1-Rahmen blockiert, der RX-Pegel allein nicht.";
        }

        return "Ohne Aussendung: Bericht, Export oder Startunterlage ergänzen und danach die Laufkarte erneut prüfen.";
    }

    /// <summary>
    /// This helper and the next one branch on the same exact art "Funk", so a step's result goal
    /// and its retrial preparation always agree on whether it was a radio step.
    /// </summary>
    private static string ErgebniszielFuerDurchfuehrungsschritt(FunkbrueckeBetaFolgebelegStartschritt schritt)
    {
        return schritt.Art == "Funk"
            ? schritt.Ziel + " speichern, Funkspur prüfen und Nachversuch-Auswertung neu erzeugen."
            : schritt.Ziel + " aktualisieren, Bericht und Exportpaket neu sichern.";
    }

    private static string NachversuchVorbereitungFuerDurchfuehrungsschritt(FunkbrueckeBetaFolgebelegStartschritt schritt)
    {
        return schritt.Art == "Funk"
            ? "Nach dem Schritt ACK/NACK, Route/Hop, Gegenstation, Kanalwächter und Exportpaket erneut bewerten."
            : "Nach dem Schritt Folgebelege, Berichtabschnitt und Download-Export erneut prüfen.";
    }

    /// <summary>
    /// The radio variant contains the substring "FB1-Horchfenster", which
    /// NachweisVorlageFuerFeldlaufErfassung searches for in a start point's next action to pick the
    /// radio evidence text; the documentation variant does not contain it.
    /// </summary>
    private static string StartPruefungFuerFeldlaufBegleitung(FunkbrueckeBetaFolgebelegDurchfuehrungsschritt schritt)
    {
        return schritt.Art == "Funk"
            ? "Start: " + schritt.Ziel + " öffnen, Feldteam bereit melden, technische Startfreigabe, Vor-TX-/FB1-Horchfenster und gültige FB1-Belegung prüfen. Keine automatische Aussendung."
            : "Start: " + schritt.Ziel + " öffnen, Bericht oder Export bereitstellen und ohne Aussendung bearbeiten.";
    }

    /// <summary>
    /// A blocking status wins over everything else. Only the exact status "wartet" stays waiting,
    /// and every other status, including unknown ones, counts as open.
    /// RueckwirkungsstatusFuerFeldlaufNachversuch reads these three values back.
    /// </summary>
    private static string ErfassungsstatusFuerFeldlaufPruefpunkt(FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt punkt)
    {
        if (IstSperre(punkt.Status))
        {
            return "Sperre";
        }

        return punkt.Status == "wartet" ? "wartet" : "offen";
    }

    /// <summary>
    /// Phase names are matched exactly, and an unknown phase gets a generic note template that
    /// names that phase.
    /// </summary>
    private static string NotizVorlageFuerFeldlaufErfassung(FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Startzeit, Testleitung, Feldteam-Bereitschaft, CAT/PTT, Audio/RX und FB1-Horchfenster kurz notieren.",
            "Durchführung" => "Paket-ID, ACK/NACK, Route/Hop, Gegenstation, Codec und beobachtete Abweichung notieren.",
            "Ergebnis" => "Übernommenes Ergebnis, Ziel-Fall, geändertes Eingabefeld und offene Restpunkte notieren.",
            "Nachversuch" => "Neue Nachversuch-Bewertung, Exportpaket-Stand und benötigten nächsten Lauf notieren.",
            _ => "Notiz zu " + punkt.Phase + ", Beobachtung und Abweichung eintragen."
        };
    }

    /// <summary>
    /// For a start point, a case-insensitive search of the next action for "FB1-Horchfenster"
    /// chooses between the radio and the documentation evidence. Every other phase just puts
    /// "Nachweis: " in front of the point's own evidence text.
    /// </summary>
    private static string NachweisVorlageFuerFeldlaufErfassung(FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt punkt)
    {
        if (punkt.Phase == "Start")
        {
            return punkt.NaechsteAktion.Contains("FB1-Horchfenster", StringComparison.OrdinalIgnoreCase)
                ? "Nachweis: technische Startfreigabe, freies Vor-TX-/FB1-Horchfenster und gültige FB1-Belegung, RX-Pegel allein zählt nicht."
                : "Nachweis: Bericht- oder Exportstand ohne PTT und ohne Funk-Audio.";
        }

        return "Nachweis: " + punkt.Nachweis;
    }

    private static string AuswirkungFuerFeldlaufErfassung(FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Sperre verhindert den Feldlaufstart; Warnung erlaubt nur bewusste Testleiterentscheidung.",
            "Durchführung" => "Erledigt schließt den aktiven Schritt; offen oder Warnung bleibt Folgebeleg.",
            "Ergebnis" => "Übernommenes Ergebnis aktualisiert Folgebelege und Startreihenfolge.",
            "Nachversuch" => "Nachversuch entscheidet, ob der Beleg bestanden ist oder erneut in die Laufkarte geht.",
            _ => "Ergebnis fließt in Bericht, Export und nächste Folgebelegbewertung ein."
        };
    }

    /// <summary>
    /// An unknown phase falls back to the point's own next action rather than a fixed text;
    /// NaechsteAktionFuerFeldlaufNachversuch below does the same.
    /// </summary>
    private static string NaechsteAktionFuerFeldlaufErfassung(FunkbrueckeBetaFolgebelegFeldlaufPruefpunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Vor Fortsetzung Ergebnisstatus setzen und Startnotiz mit Nachweis füllen.",
            "Durchführung" => "Nach dem Funk- oder Dokumentationsschritt Ergebnisstatus, Notiz und Nachweis erfassen.",
            "Ergebnis" => "Nachweis in den Ziel-Fall übernehmen und Folgebelege neu erzeugen.",
            "Nachversuch" => "Nachversuch-Auswertung neu erzeugen und Exportpaket sichern.",
            _ => punkt.NaechsteAktion
        };
    }

    /// <summary>
    /// "Sperre" becomes "blockiert" and "wartet" stays "wartet". "offen", and any unrecognised
    /// recording status, becomes "übernahmebereit", so an unknown value counts as ready for
    /// takeover.
    /// </summary>
    private static string RueckwirkungsstatusFuerFeldlaufNachversuch(FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
    {
        if (punkt.Erfassungsstatus == "Sperre") return "blockiert";
        if (punkt.Erfassungsstatus == "wartet") return "wartet";
        return "übernahmebereit";
    }

    private static string NachversuchFeldFuerFeldlaufErfassung(FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Kanalwächter/FB1-Horchfenster",
            "Durchführung" => "ACK/NACK, Route/Hop und Gegenstation",
            "Ergebnis" => "Mehrstations-Ergebnis und Folgebelege",
            "Nachversuch" => "Exportpaket und Abschlussbewertung",
            _ => "Feldtestbericht"
        };
    }

    private static string UebernahmeRegelFuerFeldlaufNachversuch(FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Nur als bestanden übernehmen, wenn technische Startfreigabe bewusst bestätigt und kein gültiger fremder FB1-Rahmen im Horchfenster gehört wurde.",
            "Durchführung" => "Nur echte Paket-ID, ACK/NACK, Route/Hop und Gegenstation aus dem Feldlauf in die Nachversuch-Auswertung übernehmen.",
            "Ergebnis" => "Gespeichertes Mehrstations-Ergebnis erneut bewerten und daraus Folgebelege sowie Startreihenfolge neu ableiten.",
            "Nachversuch" => "Nach dem Exportpaket die Nachversuch-Auswertung neu erzeugen und bestandene Punkte aus der Laufkarte entfernen.",
            _ => "Erfassten Nachweis prüfen und danach Bericht sowie Exportpaket neu sichern."
        };
    }

    /// <summary>
    /// The waiting and default texts both append the point's evidence template, so the open
    /// follow-up work names the evidence that is still needed.
    /// </summary>
    private static string OffeneNacharbeitFuerFeldlaufNachversuch(FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
    {
        return punkt.Erfassungsstatus switch
        {
            "Sperre" => "Blockierende Abweichung bleibt im nächsten Durchführungsplan ganz oben.",
            "wartet" => "Wartet auf vorherige Phase; " + punkt.NachweisVorlage,
            _ => "Nach Feldlauf Ergebnisstatus setzen und Nachweis prüfen: " + punkt.NachweisVorlage
        };
    }

    private static string NaechsteAktionFuerFeldlaufNachversuch(FunkbrueckeBetaFolgebelegFeldlaufErfassungspunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "Startnachweis übernehmen oder blockierenden Kanal erneut prüfen.",
            "Durchführung" => "Funkspur speichern, Mehrstationsfall aktualisieren und Nachversuch neu berechnen.",
            "Ergebnis" => "Übernommenes Ergebnis gegen Pflichtfelder prüfen und Folgebelege neu erzeugen.",
            "Nachversuch" => "Exportpaket sichern, Berichtabschnitt aktualisieren und Abschlussstatus neu bewerten.",
            _ => punkt.NaechsteAktion
        };
    }

    /// <summary>
    /// "wartet" has no case of its own here and, like any unknown value, ends in "bleibt offen";
    /// only "übernahmebereit" counts as done. The next four methods branch on the same three cases,
    /// so a point's target, decision, rule and next action stay consistent with this status.
    /// </summary>
    private static string RuecklaufstatusFuerNachversuchRuecklauf(FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
    {
        return punkt.Rueckwirkungsstatus switch
        {
            "übernahmebereit" => "erledigt",
            "blockiert" => "blockiert",
            _ => "bleibt offen"
        };
    }

    private static string FolgebelegZielFuerNachversuchRuecklauf(FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
    {
        return punkt.Rueckwirkungsstatus switch
        {
            "übernahmebereit" => "Nachversuch-Auswertung: " + punkt.NachversuchFeld,
            "blockiert" => "nächster Durchführungsplan Rang 1: " + punkt.NachversuchFeld,
            _ => "Folgebeleg bleibt offen: " + punkt.NachversuchFeld
        };
    }

    private static string EntscheidungFuerNachversuchRuecklauf(FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
    {
        return punkt.Rueckwirkungsstatus switch
        {
            "übernahmebereit" => "in Nachversuch übernehmen und aus den offenen Folgebelegen entfernen",
            "blockiert" => "nicht übernehmen; blockierenden Punkt zuerst erneut führen",
            _ => "noch nicht übernehmen; als Folgebeleg für den nächsten Feldlauf behalten"
        };
    }

    private static string BelegregelFuerNachversuchRuecklauf(FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
    {
        return punkt.Rueckwirkungsstatus switch
        {
            "übernahmebereit" => "Übernahme nur mit geprüfter Notiz und Nachweis: " + punkt.UebernahmeRegel,
            "blockiert" => "Blockierende Abweichung bleibt vorn: " + punkt.OffeneNacharbeit,
            _ => "Wartet auf vorherige Phase oder echten Nachweis: " + punkt.OffeneNacharbeit
        };
    }

    private static string NaechsteAktionFuerNachversuchRuecklauf(FunkbrueckeBetaFolgebelegFeldlaufNachversuchPunkt punkt)
    {
        return punkt.Rueckwirkungsstatus switch
        {
            "übernahmebereit" => "Nachversuch-Auswertung mit " + punkt.NachversuchFeld + " neu berechnen und Folgebelege danach neu erzeugen.",
            "blockiert" => "Blockade beheben, " + punkt.NachversuchFeld + " erneut prüfen und keinen automatischen TX auslösen.",
            _ => "Punkt als Folgebeleg behalten, vorherige Phase abschließen und danach " + punkt.NachversuchFeld + " erneut bewerten."
        };
    }

    /// <summary>
    /// Chooses the FB2 mode for passive measurement. A blocked point always requests ZweiFskRobust.
    /// Otherwise the phase picks the requested mode: the profile's catalog entry supplies it for
    /// Start and Durchführung, and the other phases use a fixed mode. The request is then passed
    /// through BegrenzeModus with the profile.
    /// </summary>
    private static Fb2UebertragungsModus Fb2MessmodusFuerRuecklaufpunkt(
        FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt punkt,
        Fb2Betriebsprofil profil)
    {
        if (punkt.Ruecklaufstatus == "blockiert")
        {
            return Fb2BetriebsprofilKatalog.BegrenzeModus(profil, Fb2UebertragungsModus.ZweiFskRobust);
        }

        Fb2UebertragungsModus angestrebterModus = punkt.Phase switch
        {
            "Start" => Fb2BetriebsprofilKatalog.Hole(profil).StandardModus,
            "Durchführung" => Fb2BetriebsprofilKatalog.Hole(profil).SchnellsterErlaubterModus,
            "Ergebnis" => Fb2UebertragungsModus.OfdmRobust,
            "Nachversuch" => Fb2UebertragungsModus.AchtFsk,
            _ => Fb2UebertragungsModus.VierFsk
        };

        Fb2UebertragungsModus begrenzterModus = Fb2BetriebsprofilKatalog.BegrenzeModus(profil, angestrebterModus);

        // Only "bleibt offen" moves the mode one step with NaechstRobuster, and the stepped mode
        // goes through BegrenzeModus again. For example, phase "Ergebnis" requests OfdmRobust,
        // which is passed through BegrenzeModus, stepped once and passed through again, while
        // "erledigt" returns the first result.
        return punkt.Ruecklaufstatus == "bleibt offen"
            ? Fb2BetriebsprofilKatalog.BegrenzeModus(profil, Fb2ModusKatalog.NaechstRobuster(begrenzterModus, 1))
            : begrenzterModus;
    }

    private static string Fb2MesszielFuerRuecklaufpunkt(FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt punkt)
    {
        return punkt.Phase switch
        {
            "Start" => "FB2-Profilgrenze, Kanalwächterlage und freie FB1-Horchfenster-Zeit als Vergleichswert notieren.",
            "Durchführung" => "FB2L-Link-Bake, stabilen Maximalmodus, aktuellen Modus, ACK-Zeit und zwei beste Nachbarn beobachten.",
            "Ergebnis" => "Airtime-Schätzung, gewählten Labor-Modus und RX-Schattenstatus dem Mehrstations-Ergebnis zuordnen.",
            "Nachversuch" => "FB2-RX-Prüfbericht, WAV-RX-Vergleich und Laborereignisse als Nachversuch-Anlage sammeln.",
            _ => "FB2-Laborbeobachtung für " + punkt.FolgebelegZiel + " vorbereiten."
        };
    }

    /// <summary>
    /// The status values here come from RuecklaufstatusFuerNachversuchRuecklauf. Anything other
    /// than erledigt and blockiert, mainly "bleibt offen", is kept as an observation task and never
    /// counts a follow-up document as done.
    /// </summary>
    private static string Fb2MessregelFuerRuecklaufpunkt(FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt punkt)
    {
        return punkt.Ruecklaufstatus switch
        {
            "erledigt" => "Nur als Laborvergleich übernehmen, wenn FB1/Mesh-Beleg bereits vollständig ist.",
            "blockiert" => "Nur robusten Fallback planen; erst die blockierende FB1/Mesh-Lage klären.",
            _ => "Als Beobachtungsaufgabe behalten; FB2-Messdaten ergänzen, aber keinen Folgebeleg als erledigt werten."
        };
    }

    /// <summary>
    /// The display name of the given mode definition appears in every branch, so the action text
    /// always names the mode it was called with.
    /// </summary>
    private static string Fb2NaechsteAktionFuerRuecklaufpunkt(
        FunkbrueckeBetaFolgebelegNachversuchRuecklaufPunkt punkt,
        Fb2ModusDefinition modusDefinition)
    {
        return punkt.Ruecklaufstatus switch
        {
            "erledigt" => modusDefinition.AnzeigeName + " als Laborvergleich protokollieren und Nachversuch-Rücklauf erneut prüfen.",
            "blockiert" => "Blockade im FB1/Mesh-Feldlauf beheben; " + modusDefinition.AnzeigeName + " nur passiv als Messziel vormerken.",
            _ => modusDefinition.AnzeigeName + " im nächsten Feldlauf passiv mitbeobachten und Rücklaufpunkt danach neu bewerten."
        };
    }

    /// <summary>
    /// Third stage of the status chain: erledigt becomes verwertbar, blockiert stays blockiert, and
    /// everything else becomes offen. The four helpers after this one take the result as messstatus
    /// instead of recomputing it, and any string other than verwertbar or blockiert gets their open
    /// branch.
    /// </summary>
    private static string Fb2MessstatusFuerMesspunkt(FunkbrueckeBetaFolgebelegFb2Messpunkt punkt)
    {
        return punkt.Ruecklaufstatus switch
        {
            "erledigt" => "verwertbar",
            "blockiert" => "blockiert",
            _ => "offen"
        };
    }

    private static string Fb2LaborbefundFuerMesspunkt(FunkbrueckeBetaFolgebelegFb2Messpunkt punkt, string messstatus)
    {
        return messstatus switch
        {
            "verwertbar" => punkt.EmpfohlenerModus + " darf als passiver Laborvergleich zum erledigten FB1/Mesh-Rücklauf geführt werden.",
            "blockiert" => punkt.EmpfohlenerModus + " bleibt nur Randbeobachtung, weil der FB1/Mesh-Rücklauf blockiert ist.",
            _ => punkt.EmpfohlenerModus + " ist noch Beobachtungsaufgabe; der zugehörige Rücklaufpunkt ist nicht erledigt."
        };
    }

    /// <summary>
    /// Only the usable case formats numbers: N0 gives a whole number with group separators and 0.0
    /// gives one decimal, both in the current culture. For example, width 2400 and airtime 1.84
    /// give "2,400 Hz, Airtime 1.8 s" under an English culture and "2.400 Hz, Airtime 1,8 s" under
    /// a German one.
    /// </summary>
    private static string Fb2NutzbarerNachweisFuerMesspunkt(FunkbrueckeBetaFolgebelegFb2Messpunkt punkt, string messstatus)
    {
        return messstatus switch
        {
            "verwertbar" => $"{punkt.EmpfohlenerModus}, {punkt.SignalbreiteHz:N0} Hz, Airtime {punkt.GeschaetzteAirtimeSekunden:0.0} s; als Laboranlage nutzbar.",
            "blockiert" => "Nicht als Nachweis nutzbar, bis die FB1/Mesh-Blockade behoben ist.",
            _ => "Noch nicht abnahmefähig; " + punkt.Messziel + " im nächsten Feldlauf erneut passiv prüfen."
        };
    }

    private static string Fb2RisikoFuerMesspunkt(string messstatus)
    {
        return messstatus switch
        {
            "verwertbar" => "Kein produktiver FB2-TX/RX; Messergebnis ist nur Laboranlage.",
            "blockiert" => "FB2-Messwert darf die blockierende FB1/Mesh-Lage nicht überdecken.",
            _ => "Offener Rücklauf kann Messwert verfälschen; nur als Beobachtung führen."
        };
    }

    private static string Fb2MessruecklaufNaechsteAktion(FunkbrueckeBetaFolgebelegFb2Messpunkt punkt, string messstatus)
    {
        return messstatus switch
        {
            "verwertbar" => "Laborvergleich an Bericht und Export anhängen; produktiven Pfad bei FB1/Mesh belassen.",
            "blockiert" => "FB1/Mesh-Blockade zuerst beheben; FB2-Messung nur als Randnotiz belassen.",
            _ => punkt.EmpfohlenerModus + " im nächsten Feldlauf erneut passiv messen und erst nach FB1/Mesh-Beleg verwerten."
        };
    }

    /// <summary>
    /// The checks run in order and the first match wins, using case-insensitive substrings. So a
    /// phase that names several topics takes the earliest group; for example, "Nachversuch ACK"
    /// gives "Fall 01" rather than "Bericht/Export". A phase containing none of the words maps to
    /// "Startprotokoll".
    /// </summary>
    private static string ZielMehrstationsfallFuerLaufkartenschritt(string phase)
    {
        if (phase.Contains("Paket", StringComparison.OrdinalIgnoreCase) || phase.Contains("ACK", StringComparison.OrdinalIgnoreCase)) return "Fall 01";
        if (phase.Contains("Route", StringComparison.OrdinalIgnoreCase) || phase.Contains("Gegenstation", StringComparison.OrdinalIgnoreCase)) return "Fall 02/03";
        if (phase.Contains("Kanal", StringComparison.OrdinalIgnoreCase) || phase.Contains("Horchfenster", StringComparison.OrdinalIgnoreCase)) return "Fall 05";
        if (phase.Contains("Nachversuch", StringComparison.OrdinalIgnoreCase)) return "Bericht/Export";
        return "Startprotokoll";
    }

    /// <summary>
    /// Here "Nachversuch" is checked first, so "Nachversuch ACK" gives the input field
    /// "Bericht/Export" even though its target case above is "Fall 01". A phase containing
    /// "Horchfenster" but not "Kanal" maps to case "Fall 05" above but to the field "Beobachtung"
    /// here.
    /// </summary>
    private static string ZielEingabefeldFuerLaufkartenschritt(string phase)
    {
        if (phase.Contains("Nachversuch", StringComparison.OrdinalIgnoreCase)) return "Bericht/Export";
        if (phase.Contains("Paket", StringComparison.OrdinalIgnoreCase) ||
            phase.Contains("ACK", StringComparison.OrdinalIgnoreCase) ||
            phase.Contains("Route", StringComparison.OrdinalIgnoreCase) ||
            phase.Contains("Gegenstation", StringComparison.OrdinalIgnoreCase) ||
            phase.Contains("Kanal", StringComparison.OrdinalIgnoreCase))
        {
            return "Nachweis";
        }

        return "Beobachtung";
    }

    /// <summary>
    /// Targets that start with "Fall" are opened with the named field, for example "Fall 05 öffnen,
    /// Feld Nachweis ergänzen: …". Other targets, such as "Bericht/Export", only get an update
    /// instruction, and zielEingabefeld is not used.
    /// </summary>
    private static string NaechsteAktionFuerFolgebeleg(
        FunkbrueckeBetaVersuchslaufkarteSchritt schritt,
        string zielMehrstationsfall,
        string zielEingabefeld)
    {
        return zielMehrstationsfall.StartsWith("Fall", StringComparison.OrdinalIgnoreCase)
            ? $"{zielMehrstationsfall} öffnen, Feld {zielEingabefeld} ergänzen: {schritt.NaechsteAktion}"
            : zielMehrstationsfall + " aktualisieren: " + schritt.NaechsteAktion;
    }

    /// <summary>
    /// Builds the report section for the test lead's start protocol and passes its status and
    /// protocol line through unchanged. One detail line sums up the release, the lead's call sign,
    /// the station pair and the pre-start run. Only a released field trial gets the archive
    /// instruction; otherwise the protocol's own next action is kept.
    /// </summary>
    public static FunkbrueckeFeldtestBerichtAbschnitt ErzeugeStartprotokollBerichtAbschnitt(
        FunkbrueckeBetaStartprotokoll startprotokoll)
    {
        return new FunkbrueckeFeldtestBerichtAbschnitt(
            "Testleiter-Startprotokoll",
            startprotokoll.Status,
            startprotokoll.Protokollzeile,
            $"Freigabe {startprotokoll.Freigabe}, Testleitung {startprotokoll.TestleiterRufzeichen}, Station {startprotokoll.Station} -> {startprotokoll.Gegenstation}. Vorstart: {startprotokoll.TechnikVorstartProbelauf}",
            startprotokoll.FeldversuchFreigegeben
                ? "Startprotokoll mit Feldtestbericht und Startmappe archivieren."
                : startprotokoll.NaechsteAktion);
    }
}
