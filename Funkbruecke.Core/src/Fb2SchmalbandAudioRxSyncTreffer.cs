using System.Numerics;
using System.Security.Cryptography;

namespace Funkbruecke.Core.Kern;

/// <summary>
/// Beschreibt einen Synchronisationstreffer innerhalb eines Schmalband-Audio-Empfangssnapshots, einschließlich seiner Qualität und Prüfsumme.
/// </summary>
/// <param name="QuellSnapshot">Gibt den Schmalband-Audio-Empfangssnapshot an, aus dem die Synchronisation stammt.</param>
/// <param name="SuchfensterStartSample">Gibt den Startindex des Suchfensters in Samples an.</param>
/// <param name="SuchfensterSampleAnzahl">Gibt die Anzahl der Samples im Suchfenster an.</param>
/// <param name="ErwarteterStartSample">Gibt den erwarteten Startindex der Synchronisation in Samples an.</param>
/// <param name="GefundenerStartSample">Gibt den gefundenen Startindex der Synchronisation in Samples an.</param>
/// <param name="TimingAbweichungSamples">Gibt die Timing-Abweichung zwischen erwartetem und gefundenem Sync-Start in Samples an.</param>
/// <param name="TimingAbweichungMillisekunden">Gibt die Timing-Abweichung zwischen erwartetem und gefundenem Sync-Start in Millisekunden an.</param>
/// <param name="QualitaetProzent">Gibt die Qualität der Synchronisation als Prozentwert an.</param>
/// <param name="SynchronwortPruefsumme">Gibt die Prüfsumme des erwarteten Synchronwortes an.</param>
/// <param name="IstGefunden">Gibt an, ob die Synchronisation gefunden wurde.</param>
/// <param name="Meldung">Gibt eine Meldung zur Synchronisation an.</param>
/// <param name="TrefferPruefsumme">Gibt die Prüfsumme des Synchronisationstreffers an.</param>
public sealed record Fb2SchmalbandAudioRxSyncTreffer(
    Fb2SchmalbandAudioRxSnapshot QuellSnapshot,
    int SuchfensterStartSample,
    int SuchfensterSampleAnzahl,
    int ErwarteterStartSample,
    int GefundenerStartSample,
    int TimingAbweichungSamples,
    double TimingAbweichungMillisekunden,
    int QualitaetProzent,
    ushort SynchronwortPruefsumme,
    bool IstGefunden,
    string Meldung,
    ushort TrefferPruefsumme);

/// <summary>
/// Beschreibt die Auswertung eines einzelnen I/Q-Fensters innerhalb des Schmalband-Audio-Empfangstrainings, einschließlich der Frequenz-, Phasen- und Taktkorrekturen sowie der Qualität.
/// </summary>
/// <param name="QuellFenster">Gibt das I/Q-Fenster an, das diese Auswertung erzeugt hat.</param>
/// <param name="FrequenzAbweichungHz">Gibt die geschätzte Frequenzabweichung in Hz an.</param>
/// <param name="RestFrequenzAbweichungHz">Gibt die geschätzte Restfrequenzabweichung in Hz an.</param>
/// <param name="PhasenKorrekturGrad">Gibt die berechnete Phasenkorrektur in Grad an.</param>
/// <param name="TaktKorrekturSamples">Gibt die berechnete Taktkorrektur in Samples an.</param>
/// <param name="QualitaetProzent">Gibt die Qualität der Fensterauswertung als Prozentwert an.</param>
/// <param name="IstGueltig">Gibt an, ob die Fensterauswertung gültig ist.</param>
/// <param name="FensterAuswertungPruefsumme">Gibt die Prüfsumme dieser Fensterauswertung an.</param>
public sealed record Fb2SchmalbandAudioRxTrainingFensterAuswertung(
    Fb2SchmalbandAudioRxFenster QuellFenster,
    double FrequenzAbweichungHz,
    double RestFrequenzAbweichungHz,
    double PhasenKorrekturGrad,
    double TaktKorrekturSamples,
    int QualitaetProzent,
    bool IstGueltig,
    ushort FensterAuswertungPruefsumme);
