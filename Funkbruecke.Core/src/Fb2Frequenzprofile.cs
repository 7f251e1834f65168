/*
 * Checks whether a transmit frequency, combined with an FB2 operating profile and transmission
 * mode, lies in a stored amateur band and a fitting activity window and avoids every listed
 * blocked frequency. It returns an Fb2FrequenzPruefung with status Ok or Sperre. Pruefe runs its
 * checks in a fixed order and stops at the first failure, so the message names the earliest rule
 * broken, and every refusal goes through the private Sperre helper. The windows, blocked
 * frequencies and suggested frequencies are static read-only lists built once when the type is
 * initialized. The windows are created through two factory methods that fix which profiles may use
 * them and which source text they cite, and BeschreibePruefung turns a result into one display
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// FB2-Standardfrequenzen und Aktivitätsfrequenzen.
/// Nationalen Freigaberahmen und lokale Genehmigung immer vor Senderdrehung gegenprüfen.
/// </summary>
public static class Fb2Frequenzprofile
{
    /// <summary>
    /// The IARU and DARC texts are copied into each window by the factory methods below. As
    /// constants they are fixed at compile time, so the order of the static property initializers
    /// further down cannot leave them unset.
    /// </summary>
    public const string BnetzaQuelle = "Bundesnetzagentur/AFuV: nationale Nutzungsbestimmungen prüfen";
    public const string IaruR1KwQuelle = "IARU Region 1 KW-Bandplan";
    public const string DarcUkwQuelle = "DARC VHF/UHF/SHF-Bandpläne";

    /// <summary>
    /// Runs four checks in order: band membership, mode bandwidth against the profile limit, a
    /// fitting activity window for the profile, and then blocked frequencies. A failing stage
    /// returns a Sperre result that carries only what has been found so far (band, window, blocking
    /// entry), so callers must expect null in the later fields. The signal edges in the result are
    /// computed here for display. The window and blocking tests receive only the centre frequency
    /// and bandwidth and apply their own rules.
    /// </summary>
    public static Fb2FrequenzPruefung Pruefe(
        long frequenzHz,
        Fb2Betriebsprofil profil,
        Fb2UebertragungsModus modus)
    {
        // Both definitions are fetched up front because the bandwidth check and every message text
        // use their display names.
        var modusDefinition = Fb2ModusKatalog.Hole(modus);
        var profilDefinition = Fb2BetriebsprofilKatalog.Hole(profil);
        var bandbreiteHz = modusDefinition.GeschaetzteBandbreiteHz;
        // This is half the bandwidth, rounded up and never below 1 Hz. For example, 2700 Hz gives
        // 1350, 501 Hz gives 251 (250.5 rounded up), and 0 Hz still gives 1, so the lower and
        // upper edges always differ.
        var halbeBandbreiteHz = Math.Max(1, (int)Math.Ceiling(bandbreiteHz / 2.0));
        // For a 2700 Hz mode at 14106500 Hz the edges are 14105150 to 14107850 Hz. With an odd
        // bandwidth, the rounding above makes the span one hertz wider than the bandwidth.
        var signalUnten = frequenzHz - halbeBandbreiteHz;
        var signalOben = frequenzHz + halbeBandbreiteHz;

        // Only the centre frequency is looked up, so this stage does not look at the signal edges
        // at all. A null result means the frequency lies in none of the stored bands, and the
        // refusal then carries no band, window or blocking entry.
        var amateurfunkBereich = AmateurfunkBandplan.FindeBereich(frequenzHz);
        if (amateurfunkBereich is null)
        {
            return Sperre(
                frequenzHz,
                bandbreiteHz,
                signalUnten,
                signalOben,
                null,
                null,
                null,
                "Frequenz liegt außerhalb der hinterlegten Amateurfunkbereiche.",
                "Frequenz auf einen zulässigen Amateurfunkbereich stellen.");
        }

        // The comparison is strictly greater, so a mode exactly as wide as the profile limit is
        // allowed. The band is attached to the result but no window, because windows are not
        // searched once the mode is already too wide.
        if (bandbreiteHz > profilDefinition.MaximaleBandbreiteHz)
        {
            return Sperre(
                frequenzHz,
                bandbreiteHz,
                signalUnten,
                signalOben,
                amateurfunkBereich,
                null,
                null,
                $"Modus {modusDefinition.AnzeigeName} ist mit ca. {bandbreiteHz} Hz breiter als das FB2-Profil {profilDefinition.AnzeigeName} erlaubt.",
                "FB2-Modus oder Betriebsprofil passend wählen.");
        }

        // Windows are first filtered by signal fit alone, ignoring the profile. This lets the
        // fallback branch below tell "fits a window meant for another profile" apart from "fits no
        // window". The array keeps the list order of AktivitaetsFenster.
        var zulaessigeFenster = AktivitaetsFenster
            .Where(fenster => fenster.SignalPasst(frequenzHz, bandbreiteHz))
            .ToArray();
        // Among the fitting windows that allow this profile, the one whose midpoint is closest to
        // the frequency wins, and the narrower bandwidth limit breaks ties. LINQ OrderBy is
        // stable, so any remaining ties keep list order. Example: 14080000 Hz lies 4500 Hz from
        // the midpoint 14084500 of the 20 m narrow window (14070000 to 14099000).
        var gewaehltesFenster = zulaessigeFenster
            .Where(fenster => fenster.PasstZuProfil(profil))
            .OrderBy(fenster => Math.Abs(Mitte(fenster) - frequenzHz))
            .ThenBy(fenster => fenster.MaximaleBandbreiteHz)
            .FirstOrDefault();

        // No window that allows this profile fits the signal. The three branches below choose the
        // most specific refusal text they can.
        if (gewaehltesFenster is null)
        {
            // In this branch every window the signal fits has already failed the profile test. The
            // first one in list order is therefore named as the window the frequency lies in.
            var fensterOhneProfil = zulaessigeFenster.FirstOrDefault();
            if (fensterOhneProfil is not null)
            {
                return Sperre(
                    frequenzHz,
                    bandbreiteHz,
                    signalUnten,
                    signalOben,
                    amateurfunkBereich,
                    fensterOhneProfil,
                    null,
                    $"Frequenz liegt zwar in {fensterOhneProfil.Name}, passt aber nicht zum FB2-Profil {profilDefinition.AnzeigeName}.",
                    "FB2-Betriebsprofil oder Frequenzfenster passend wählen.");
            }

            // This is the last attempt before the generic refusal. It looks for windows allowed
            // for this profile that contain the centre frequency even though the whole signal does
            // not fit, taking the narrowest limit first. That yields the hint to pick a narrower
            // mode or move away from the window edge, and the message shows the edges computed
            // earlier.
            var fensterFuerSignalsperre = AktivitaetsFenster
                .Where(fenster => fenster.PasstZuProfil(profil) && fenster.EnthaeltMitte(frequenzHz))
                .OrderBy(fenster => fenster.MaximaleBandbreiteHz)
                .FirstOrDefault();
            if (fensterFuerSignalsperre is not null)
            {
                return Sperre(
                    frequenzHz,
                    bandbreiteHz,
                    signalUnten,
                    signalOben,
                    amateurfunkBereich,
                    fensterFuerSignalsperre,
                    null,
                    $"Signal {signalUnten:N0}-{signalOben:N0} Hz passt nicht vollständig in {fensterFuerSignalsperre.Name} oder überschreitet {fensterFuerSignalsperre.MaximaleBandbreiteHz} Hz.",
                    "Schmaleren Modus wählen oder weiter von der Bandplangrenze weggehen.");
            }

            // Reached when the signal fits no window at all and the centre lies in no window
            // allowed for this profile. Only the band is reported.
            return Sperre(
                frequenzHz,
                bandbreiteHz,
                signalUnten,
                signalOben,
                amateurfunkBereich,
                null,
                null,
                "Frequenz liegt in keinem hinterlegten FB2-Aktivitätsfenster.",
                "Eine FB2-Frequenzvorlage oder ein passendes Bandplanfenster wählen.");
        }

        // Blocked frequencies are checked only after a window was chosen, so a frequency outside
        // every window is never reported as touching one. If several entries are touched, the one
        // whose centre is nearest the transmit frequency is named, and equal distances keep list
        // order. Example: at 14076000 Hz the 20 m FT8 entry (14074000) and the JS8/FT4 entry
        // (14078000) are both 2000 Hz away. If both are touched, FT8 is reported because it is
        // listed first.
        var sperre = Sperrfrequenzen
            .Where(sperrfrequenz => sperrfrequenz.Beruehrt(frequenzHz, bandbreiteHz))
            .OrderBy(sperrfrequenz => Math.Abs(sperrfrequenz.FrequenzHz - frequenzHz))
            .FirstOrDefault();
        // The refusal keeps the chosen window as well as the blocking entry, so a caller can show
        // both.
        if (sperre is not null)
        {
            return Sperre(
                frequenzHz,
                bandbreiteHz,
                signalUnten,
                signalOben,
                amateurfunkBereich,
                gewaehltesFenster,
                sperre,
                $"Frequenz berührt die Sperrfrequenz {sperre.Name}: {sperre.Grund}",
                "Andere FB2-Aktivitätsfrequenz wählen und danach Kanal frei prüfen.");
        }

        // This is the only path that yields Ok. The blocking field is null, and the next-action
        // text still asks for a free-channel check and quotes the chosen window's source text.
        return new Fb2FrequenzPruefung(
            Fb2FrequenzPruefStatus.Ok,
            frequenzHz,
            bandbreiteHz,
            signalUnten,
            signalOben,
            amateurfunkBereich,
            gewaehltesFenster,
            null,
            $"FB2-Frequenz passt: {gewaehltesFenster.Name}, Signal ca. {bandbreiteHz} Hz, {modusDefinition.AnzeigeName}, Profil {profilDefinition.AnzeigeName}.",
            $"Vor TX trotzdem Kanal frei prüfen und auf bekannte FB1-/FB2-Signale hören. Quelle: {gewaehltesFenster.Quelle}.");
    }

    /// <summary>
    /// Builds one display line from a result. Only the prefix depends on Freigegeben; the rest is
    /// the frequency, the message and the next action joined by spaces.
    /// </summary>
    public static string BeschreibePruefung(Fb2FrequenzPruefung pruefung)
    {
        // The N0 format adds the current culture's group separators and no decimals. For example,
        // 14106500 becomes 14,106,500 under an English culture or 14.106.500 under a German one.
        var frequenzText = $"{pruefung.FrequenzHz:N0} Hz";
        return pruefung.Freigegeben
            ? $"OK: {frequenzText}: {pruefung.Meldung} {pruefung.NaechsteAktion}"
            : $"Sperre: {frequenzText}: {pruefung.Meldung} {pruefung.NaechsteAktion}";
    }

    /// <summary>
    /// Each window has a name, band, start and end in Hz, the largest signal bandwidth it allows
    /// and a usage note. The entries are listed by rising frequency, but list position only matters
    /// for ties and for the first-match fallback in Pruefe. Some neighbours share a boundary
    /// (3600000 Hz, 21110000 Hz), and whether such a point counts for both windows is decided by
    /// the window's own methods. Pruefe filters and sorts the whole list on every call.
    /// </summary>
    public static IReadOnlyList<Fb2AktivitaetsFenster> AktivitaetsFenster { get; } =
    [
        NeuesSsbFenster("160 m Digimode", "160 m", 1840000, 1843000, 2700, "All-Mode/Digimode-Bereich; wegen Bandnähe und Nachtbelegung nur schmale FB2-Profile als Startvorlage."),
        NeuesSsbFenster("80 m Digimode schmal", "80 m", 3580000, 3600000, 500, "Schmalband-Digimodes, automatische Datenstationen erst im passenden Teilbereich."),
        NeuesSsbFenster("80 m Digimode breit", "80 m", 3600000, 3620000, 2700, "All-Mode/Digimode-Bereich, wegen starker Belegung nur bewusst nutzen."),
        NeuesSsbFenster("60 m Digimode", "60 m", 5354000, 5366000, 2700, "60-m-Sonderbereich; nationale Freigabe, Leistungsgrenzen und lokale Belegung vor jedem Test prüfen."),
        NeuesSsbFenster("40 m Digimode schmal", "40 m", 7040000, 7050000, 500, "Schmalband-Digimodes, sehr belegt."),
        NeuesSsbFenster("40 m Digimode breit", "40 m", 7050000, 7060000, 2700, "All-Mode/Digimode-Bereich mit besonderer Rücksicht auf Nachbarkanäle."),
        NeuesSsbFenster("30 m Digimode schmal", "30 m", 10130000, 10150000, 500, "Nur schmale Digimodes; breite FB2-Modi bleiben gesperrt."),
        NeuesSsbFenster("20 m Digimode schmal", "20 m", 14070000, 14099000, 500, "Schmalband-Digimodes, bekannte Aktivitätsfrequenzen werden gesperrt."),
        NeuesSsbFenster("20 m Digimode breit", "20 m", 14101000, 14112000, 2700, "All-Mode/Digimode-Fenster für breitere SSB-taugliche FB2-Profile."),
        NeuesSsbFenster("17 m Digimode schmal", "17 m", 18095000, 18109000, 500, "Schmalband-Digimodes."),
        NeuesSsbFenster("17 m Digimode breit", "17 m", 18111000, 18120000, 2700, "All-Mode/Digimode-Fenster für breitere SSB-taugliche FB2-Profile."),
        NeuesSsbFenster("15 m Digimode schmal", "15 m", 21070000, 21110000, 500, "Schmalband-Digimodes."),
        NeuesSsbFenster("15 m Digimode breit", "15 m", 21110000, 21120000, 2700, "All-Mode/Digimode-Fenster für breitere SSB-taugliche FB2-Profile; nicht für Sprech-SSB vormerken."),
        NeuesSsbFenster("12 m Digimode schmal", "12 m", 24915000, 24929000, 500, "Schmalband-Digimodes."),
        NeuesSsbFenster("12 m Digimode breit", "12 m", 24931000, 24940000, 2700, "All-Mode/Digimode-Fenster für breitere SSB-taugliche FB2-Profile."),
        NeuesSsbFenster("10 m Digimode schmal", "10 m", 28070000, 28150000, 500, "Schmalband-Digimodes."),
        NeuesSsbFenster("10 m Digimode breit", "10 m", 28300000, 28320000, 2700, "All-Mode/Digimode-Fenster für breitere SSB-taugliche FB2-Profile."),
        NeuesSsbFenster("6 m MGM schmal", "6 m", 50300000, 50400000, 2700, "MGM/CW-Schmalbandbereich, keine FM-Breitmodi."),
        NeuesFmFenster("6 m digitale Kommunikation", "6 m", 50620000, 50750000, 12000, "Digitale Kommunikation im 6-m-Band; aktuelle nationale Freigabe und lokale Belegung prüfen."),
        NeuesFmFenster("4 m digitale Kommunikation", "4 m", 70150000, 70210000, 12000, "4-m-Sonderbereich; nationale Freigabe, Bandplan und lokale Belegung bewusst prüfen."),
        NeuesSsbFenster("2 m MGM/SSB", "2 m", 144110000, 144180000, 2700, "MGM/SSB-Schmalbandbereich, keine FM-Breitmodi."),
        NeuesFmFenster("2 m digitale Sendearten", "2 m", 144794000, 144969000, 12500, "Digitale Sendearten einschließlich automatischer Stationen; APRS und DV-Gateways sind gesperrt."),
        NeuesSsbFenster("70 cm MGM/SSB", "70 cm", 432080000, 432390000, 2700, "Schmalband-MGM/SSB mit bekannten Aktivitätsfrequenzen."),
        NeuesFmFenster("70 cm digitale Kommunikation unten", "70 cm", 438025000, 438275000, 12500, "Digitale Kommunikation; lokale Relais-/Gateway-Koordination prüfen."),
        NeuesFmFenster("70 cm digitale Kommunikation oben", "70 cm", 439825000, 439975000, 12500, "Digitale Kommunikation; lokale Relais-/Gateway-Koordination prüfen."),
    ];

    /// <summary>
    /// Each entry passes a name, a frequency in Hz, a further number and a reason to its
    /// constructor, and its Beruehrt method decides whether a signal touches it. The list is not in
    /// strict frequency order (40 m FT4 follows 40 m FT8). That only matters when two touched
    /// entries are equally far from the transmit frequency, because then the earlier one is
    /// reported.
    /// </summary>
    public static IReadOnlyList<Fb2FrequenzSperre> Sperrfrequenzen { get; } =
    [
        new Fb2FrequenzSperre("160 m WSPR", 1836600, 1200, "Bekannte WSPR-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("160 m FT8/JT9", 1840000, 1500, "Bekannte FT8-/JT9-nahe Aktivität."),
        new Fb2FrequenzSperre("80 m FT8", 3573000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("80 m PSK31", 3580000, 1200, "Bekannte PSK31-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("60 m FSQ", 5355000, 1200, "Bekannte FSQ-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("60 m JT65", 5357000, 1500, "Bekannte JT65-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("60 m JT9", 5359000, 1500, "Bekannte JT9-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("60 m WSPR", 5364700, 2000, "Bekannte WSPR-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("40 m FT8", 7074000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("40 m FT4", 7047000, 1500, "Bekannte FT4-/Digimode-Aktivität."),
        new Fb2FrequenzSperre("30 m FT8", 10136000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("30 m WSPR", 10140000, 2000, "Bekannte WSPR-/Schmalband-Aktivität."),
        new Fb2FrequenzSperre("20 m PSK31", 14070000, 1200, "Bekannte PSK31-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("20 m FT8", 14074000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("20 m JS8/FT4", 14078000, 2500, "Bekannte JS8Call-/FT4-nahe Aktivität."),
        new Fb2FrequenzSperre("20 m WSPR", 14095600, 2000, "Bekannte WSPR-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("17 m FT8", 18100000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("15 m PSK31", 21070000, 1200, "Bekannte PSK31-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("15 m FT8", 21074000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("12 m FT8", 24915000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("10 m FT8", 28074000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("10 m PSK31", 28120000, 1500, "Bekannte PSK31-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("6 m FT8", 50313000, 1500, "Bekannte FT8-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("6 m WSPR/Baken", 50401000, 2000, "WSPR-/Bakenbereich im DARC-Bandplan."),
        new Fb2FrequenzSperre("6 m RTTY", 50600000, 2000, "RTTY-Aktivitätsfrequenz."),
        new Fb2FrequenzSperre("6 m DV-Anruf", 50630000, 3000, "DV-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m PSK31", 144138000, 1500, "MGM-/PSK31-Aktivitätszentrum."),
        new Fb2FrequenzSperre("2 m SSB-Anruf", 144300000, 3000, "SSB-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m MGM-Anruf", 144370000, 2000, "MGM-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m Baken/WSPR", 144492000, 2000, "Baken-/WSPR-Schutzbereich."),
        new Fb2FrequenzSperre("2 m RTTY", 144600000, 2000, "RTTY-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m FAX", 144700000, 2000, "FAX-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m ATV", 144750000, 5000, "ATV-An-/Rückruffrequenz."),
        new Fb2FrequenzSperre("2 m APRS", 144800000, 6250, "APRS-Frequenz."),
        new Fb2FrequenzSperre("2 m DV-Gateway unten", 144812500, 6250, "DV Simplex AP/Gateway."),
        new Fb2FrequenzSperre("2 m DV-Gateway oben", 144862500, 6250, "DV Simplex AP/Gateway."),
        new Fb2FrequenzSperre("2 m Burst-Steuerung", 144925000, 6250, "Burst-Aussendungen zu Steuerungszwecken."),
        new Fb2FrequenzSperre("2 m DV-Anruf", 145375000, 6250, "DV-Anruffrequenz."),
        new Fb2FrequenzSperre("2 m FM-Anruf", 145500000, 6250, "FM-Anruffrequenz."),
        new Fb2FrequenzSperre("70 cm PSK31", 432088000, 1500, "MGM-/PSK31-Anruffrequenz."),
        new Fb2FrequenzSperre("70 cm FSK441", 432370000, 2000, "MGM-/FSK441-Anruffrequenz."),
        new Fb2FrequenzSperre("70 cm Baken", 432450000, 55000, "Bakenbereich und Schutzbereich 432,400 bis 432,500 MHz."),
        new Fb2FrequenzSperre("70 cm DV-Anruf", 433450000, 6250, "DV-Anruffrequenz."),
        new Fb2FrequenzSperre("70 cm FM-Anruf", 433500000, 6250, "FM-Anruffrequenz."),
    ];

    /// <summary>
    /// Each suggestion pairs a frequency with the profile and mode meant for it, so a caller can
    /// pass those three values straight to Pruefe. Nothing checks them when the list is built;
    /// whether one is accepted depends on Pruefe and the two lists above at call time. Example: the
    /// 2 m suggestion 144887500 Hz lies in the 2 m digital window 144794000 to 144969000, whose
    /// midpoint is 144881500.
    /// </summary>
    public static IReadOnlyList<Fb2FrequenzEmpfehlung> EmpfohleneAktivitaetsfrequenzen { get; } =
    [
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 160 m schmal", "160 m", 1842500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmale 160-m-Startvorlage; vor allem nachts sehr vorsichtig und nur nach freiem Kanal nutzen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 80 m schmal", "80 m", 3590500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmales KW-Digimode-Fenster; wegen hoher Belegung nur nach freiem Kanal nutzen."),
        new Fb2FrequenzEmpfehlung("FB2 USB 80 m Vorschlag", "80 m", 3614000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Zusätzlicher USB-Vorschlag im 80-m-All-Mode/Digimode-Fenster; keine exklusive Frequenz, vor TX immer Kanal prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 60 m schmal", "60 m", 5362000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "60-m-Sonderbereich: nur bei nationaler Freigabe, passender Lizenz und freiem Kanal nutzen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 40 m schmal", "40 m", 7042500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmales 40-m-Digimode-Fenster; FT4-/FT8-Nähe und Nachbarkanäle besonders prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 USB 40 m Vorschlag", "40 m", 7052500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Zusätzlicher USB-Vorschlag im 40-m-All-Mode/Digimode-Fenster; keine exklusive Frequenz, Nachbarkanäle und Kanal vor TX prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 30 m schmal", "30 m", 10147500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmaler Fallback für 30 m; nur robuste schmale Modi passen."),
        new Fb2FrequenzEmpfehlung("FB2 SSB 20 m breit", "20 m", 14106500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Breites KW-Digimode-Fenster; nur nach freiem Kanal und SSB-Audioabgleich."),
        new Fb2FrequenzEmpfehlung("FB2 USB 20 m Vorschlag", "20 m", 14101500, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Zusätzlicher USB-Vorschlag im 20-m-All-Mode/Digimode-Fenster; wegen Nähe zur unteren Fensterkante initial nur 2-FSK, Abstand zum Bakenbereich und freie Frequenz vor TX prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 SSB 17 m breit", "17 m", 18116000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Breites KW-Digimode-Fenster mit wenig Abstand zu Nachbargrenzen bewusst prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 15 m schmal", "15 m", 21090000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmales 15-m-Digimode-Fenster mit Abstand zu bekannten Aktivitätsfrequenzen."),
        new Fb2FrequenzEmpfehlung("FB2 USB 15 m Vorschlag", "15 m", 21114000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Zusätzlicher USB-Vorschlag im 15-m-All-Mode/Digimode-Fenster; keine exklusive Frequenz, lokale Belegung prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 2-FSK 12 m schmal", "12 m", 24925000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.ZweiFskRobust, "Schmales 12-m-Digimode-Fenster mit Abstand zu FT8."),
        new Fb2FrequenzEmpfehlung("FB2 USB 12 m Vorschlag", "12 m", 24936000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Zusätzlicher USB-Vorschlag im 12-m-All-Mode/Digimode-Fenster; keine exklusive Frequenz, vor TX immer Kanal prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 SSB 10 m breit", "10 m", 28310000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Breiteres 10-m-Digimode-Fenster; freie Belegung vor jeder Aussendung prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 USB 10 m Vorschlag", "10 m", 28316000, Fb2Betriebsprofil.SsbSchmal, Fb2UebertragungsModus.AchtFsk, "Zusätzlicher USB-Vorschlag im 10-m-All-Mode/Digimode-Fenster; keine exklusive Frequenz, vor TX immer Kanal prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 FM 6 m", "6 m", 50650000, Fb2Betriebsprofil.FmNormal, Fb2UebertragungsModus.AchtFsk, "Digitale Kommunikation im 6-m-Band; nationale Freigabe und lokale Belegung prüfen."),
        new Fb2FrequenzEmpfehlung("FB2 FM 4 m", "4 m", 70180000, Fb2Betriebsprofil.FmNormal, Fb2UebertragungsModus.AchtFsk, "4-m-Sonderbereich; nur bei nationaler Freigabe, passendem Bandplanfenster und freiem Kanal nutzen."),
        new Fb2FrequenzEmpfehlung("FB2 FM 2 m", "2 m", 144887500, Fb2Betriebsprofil.FmNormal, Fb2UebertragungsModus.AchtFsk, "Digitalfenster zwischen DV-Gateway-Bereich und Burst-Steuerung; APRS bleibt gesperrt."),
        new Fb2FrequenzEmpfehlung("FB2 FM 70 cm", "70 cm", 438125000, Fb2Betriebsprofil.FmNormal, Fb2UebertragungsModus.AchtFsk, "Digital-Communications-Fenster; lokale Relais-/Gateway-Koordination prüfen."),
    ];

    /// <summary>
    /// Creates a window that only the SsbSchmal profile may use. The source text is chosen by exact
    /// band name: "6 m", "2 m" and "70 cm" get the DARC text, and any other band string, including
    /// a differently spelled one, gets the IARU text.
    /// </summary>
    private static Fb2AktivitaetsFenster NeuesSsbFenster(
        string name,
        string band,
        long startHz,
        long endeHz,
        int maximaleBandbreiteHz,
        string nutzung)
    {
        return new Fb2AktivitaetsFenster(
            name,
            band,
            startHz,
            endeHz,
            maximaleBandbreiteHz,
            [Fb2Betriebsprofil.SsbSchmal],
            nutzung,
            band is "6 m" or "2 m" or "70 cm" ? DarcUkwQuelle : IaruR1KwQuelle);
    }

    /// <summary>
    /// Creates a window open to the FmNormal and FmBreitLabor profiles. It cites the DARC text
    /// whatever the band.
    /// </summary>
    private static Fb2AktivitaetsFenster NeuesFmFenster(
        string name,
        string band,
        long startHz,
        long endeHz,
        int maximaleBandbreiteHz,
        string nutzung)
    {
        return new Fb2AktivitaetsFenster(
            name,
            band,
            startHz,
            endeHz,
            maximaleBandbreiteHz,
            [Fb2Betriebsprofil.FmNormal, Fb2Betriebsprofil.FmBreitLabor],
            nutzung,
            DarcUkwQuelle);
    }

    /// <summary>
    /// Computes the window midpoint with integer division, so an odd span rounds down. For example,
    /// 3580000 to 3600000 gives 3590000, and 14101000 to 14112000 gives 14106500. Pruefe uses this
    /// value to rank fitting windows by distance.
    /// </summary>
    private static long Mitte(Fb2AktivitaetsFenster fenster)
    {
        return fenster.StartHz + ((fenster.EndeHz - fenster.StartHz) / 2);
    }

    /// <summary>
    /// Builds a refused result with the status fixed to Sperre and every other argument copied
    /// unchanged. Each non-Ok return in Pruefe comes through here, passing null for any stage it
    /// did not reach.
    /// </summary>
    private static Fb2FrequenzPruefung Sperre(
        long frequenzHz,
        int bandbreiteHz,
        long untereSignalkante,
        long obereSignalkante,
        AmateurfunkFrequenzbereich? amateurfunkBereich,
        Fb2AktivitaetsFenster? fenster,
        Fb2FrequenzSperre? sperre,
        string meldung,
        string naechsteAktion)
    {
        return new Fb2FrequenzPruefung(
            Fb2FrequenzPruefStatus.Sperre,
            frequenzHz,
            bandbreiteHz,
            untereSignalkante,
            obereSignalkante,
            amateurfunkBereich,
            fenster,
            sperre,
            meldung,
            naechsteAktion);
    }
}
