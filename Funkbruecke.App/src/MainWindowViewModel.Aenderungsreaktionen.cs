/*
 * Reacts to changes of the view model's bound properties: each partial On…Changed method runs
 * after CommunityToolkit.Mvvm sets a generated property, and it refreshes the status texts, lists
 * and release states that depend on it. Selection handlers copy the selected row into editor
 * properties or load a preview from the row's file path, and most reset their status text when the
 * selection becomes null. Numeric settings are clamped to a fixed range. When clamping changes the
 * value, the handler writes it back and returns, so the follow-up work runs once, in the nested
 * change call that carries the in-range value. The channel-free and listening-window toggles share
 * one refresh chain: channel status, QSO flow, send release and FB2 release.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Funkbruecke.Core.Kern;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    partial void OnStationsZusatzangabenChanged(string value) => AktualisiereStationsprofilStatus();

    /// <summary>
    /// A null selection leaves the macro editor fields as they are, so clearing the list selection
    /// does not erase the text being edited.
    /// </summary>
    partial void OnAusgewaehltesMakroChanged(MakroZeile? value)
    {
        if (value is null)
        {
            return;
        }

        MakroName = value.Name;
        MakroBeschreibung = value.Beschreibung;
        MakroText = value.Text;
        MakroStatus = $"Makro „{value.Name}“ geladen.";
    }

    partial void OnAusgewaehltesFormularChanged(FormularZeile? value)
    {
        if (value is null)
        {
            return;
        }

        FormularName = value.Name;
        FormularKategorie = value.Kategorie;
        FormularFelderText = value.Felder;
        // Values are rebuilt empty from the form's template instead of being kept, so selecting a
        // form discards values entered for the previous one.
        FormularWerteText = ErzeugeLeereFormularWerte(value.Vorlage);
        FormularStatus = $"Formular „{value.Name}“ geladen.";
    }

    partial void OnDateiChunkGroesseChanged(int value)
    {
        var normalisiert = DateiTransferCodec.NormalisiereChunkGroesse(value);
        // Writing the normalised size back re-enters this handler with an in-range value, and that
        // call sets the status and the field-test limits. The return keeps this outer call from
        // doing the same work with the rejected value.
        if (normalisiert != value)
        {
            DateiChunkGroesse = normalisiert;
            return;
        }

        DateiTransferStatus = $"Dateiübertragung bereit: Chunkgröße {normalisiert} Byte, maximale Datei {DateiTransferCodec.FormatiereDateigroesse(DateiTransferCodec.MaximaleDateigroesseBytes)}.";
        AktualisiereFeldtestGrenzen();
    }

    partial void OnMeshDateiArbeitsFilterChanged(string value) => AktualisiereMeshDateiArbeitsliste();

    partial void OnAusgewaehlteMeshDateiArbeitsZeileChanged(MeshDateiArbeitsZeile? value)
    {
        // When the selection is cleared, both refreshes receive a null file id.
        AktualisiereMeshDateiDetails(value?.DateiId);
        AktualisiereMeshDateiVerbundstatus(value?.DateiId, true);
    }

    partial void OnAusgewaehlteMeshDateiDetailZeileChanged(MeshDateiDetailZeile? value)
    {
        MeshDateiDetailStatus = value is null
            ? "Keine Mesh-Datei-Detailzeile ausgewählt."
            : $"Detail ausgewählt: {value.Typ} {value.Chunk}, Aktion: {value.Aktion}.";
    }

    partial void OnMeshZielRufzeichenChanged(string value)
    {
        AktualisiereZielRufzeichenAuswahl();
        // Route calculation is skipped for an empty or whitespace target and for the broadcast
        // call sign, compared without regard to case. The send release and QSO flow are refreshed
        // in every case.
        if (!string.IsNullOrWhiteSpace(value) &&
            !value.Equals(BroadcastRufzeichen, StringComparison.OrdinalIgnoreCase))
        {
            BerechneMeshRoute();
        }

        AktualisiereEinfachSendefreigabe();
        AktualisiereEinfachFb2QsoAblauf();
    }

    partial void OnFb2RxWavWiederanalyseVergleichFilterChanged(string value) =>
        AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("Filter geändert");

    partial void OnFb2RxWavRxFeldserienBilanzFilterChanged(string value)
    {
        // Balances can only be rebuilt from an earlier RX decision. Until one exists, a filter
        // change is stored but nothing is recomputed.
        if (_letzteFb2RxWavRxEntscheidung is not null)
        {
            AktualisiereFb2RxWavRxFeldserienBilanzen(_letzteFb2RxWavRxEntscheidung);
        }
    }

    partial void OnAusgewaehlterFb2RxPruefberichtChanged(Fb2RxPruefberichtZeile? value)
    {
        if (value is null)
        {
            // Clearing the selection resets the marked protocol id to an empty string before the
            // selection status and history are refreshed.
            _fb2RxWavMarkierteProtokollId = string.Empty;
            AktualisiereFb2RxWavWiederanalyseAuswahlStatus(null);
            AktualisiereFb2RxWavPruefberichtHistorie();
            return;
        }

        _fb2RxWavMarkierteProtokollId = value.ProtokollId;
        AktualisiereFb2RxWavWiederanalyseAuswahlStatus(value);
        Fb2RxPruefberichtListeStatus = $"Ausgewählt: {value.Zeit}, {value.Status}, {value.Haupt}, Feldserie {value.Feldserie}, Audio {value.Audio}. {value.AudioPruefung} {Fb2RxWavWiederanalyseVergleichAuswahlStatus}";
        // With the filter set to "Auswahl" (any case), the comparison view depends on the
        // selection and is rebuilt. Any other filter leaves it alone and only refreshes the report
        // history.
        if (Fb2RxWavWiederanalyseVergleichFilter.Equals("Auswahl", StringComparison.OrdinalIgnoreCase))
        {
            AktualisiereFb2RxWavWiederanalyseVergleichAnzeige("Auswahl geändert");
        }
        else
        {
            AktualisiereFb2RxWavPruefberichtHistorie();
        }
    }

    partial void OnAusgewaehlteFb2RxWavRxFeldserienBilanzChanged(Fb2RxWavRxFeldserienBilanzZeile? value) =>
        AktualisiereFb2RxWavRxFeldserienUrsachenDetail(value);

    partial void OnAusgewaehltesFb2BetriebsprofilChanged(Fb2BetriebsprofilZeile? value)
    {
        if (value is null)
        {
            return;
        }

        // While the startup reload is running, the profile-dependent refreshes are deferred and
        // only placeholder texts are shown.
        if (_startNachladungLaeuft)
        {
            Fb2LaborModusStatus = "FB2-Labormodus wird nach dem Fensterstart geladen.";
            Fb2AirtimeStatus = "FB2-Airtime wird nach dem Fensterstart geladen.";
            return;
        }

        AktualisiereFb2LaborModi();
        AktualisiereFb2Planung();
        AktualisiereEinfachFb2ModuswahlStatus(null);
        AktualisiereEinfachModusPlanVorschau();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2LaborEreignisFilterChanged(string value) => AktualisiereFb2LaborEreignisFilter(null);

    partial void OnAusgewaehltesFb2LaborEreignisChanged(Fb2LaborEreignisZeile? value) =>
        AktualisiereFb2LaborEreignisDetail(value);

    partial void OnAusgewaehlterFb2LaborModusChanged(Fb2LaborModusZeile? value)
    {
        AktualisiereFb2LaborModusStatus();
        AktualisiereEinfachFb2ModuswahlStatus(null);
        AktualisiereEinfachModusPlanVorschau();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb2TestaudioFreigegebenChanged(bool value) =>
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();

    partial void OnFb2MvpTestTxFreigegebenChanged(bool value) =>
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();

    partial void OnAusgewaehltesFb2MvpQsoProtokollChanged(Fb2MvpQsoProtokollZeile? value)
    {
        // A null selection only replaces the status text; no preview is loaded.
        if (value is null)
        {
            Fb2MvpQsoProtokollStatus = "FB2-MVP-QSO-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        LadeFb2MvpQsoProtokollVorschau(value.JsonPfad);
    }

    partial void OnAusgewaehltesFb2MvpFeldtestAbnahmeProtokollChanged(Fb2MvpFeldtestAbnahmeProtokollZeile? value)
    {
        // All three protocol texts are reset together, so no stale check result remains from an
        // earlier file.
        if (value is null)
        {
            Fb2MvpFeldtestAbnahmeProtokollStatus = "FB2-MVP-Abnahme-Protokoll-Historie: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollPruefung = "Abnahme-Protokoll-Prüfung: keine Datei ausgewählt.";
            Fb2MvpFeldtestAbnahmeProtokollPrueffaelle = "Abnahme-Protokoll-Prüffälle: keine Datei ausgewählt.";
            return;
        }

        LadeFb2MvpFeldtestAbnahmeProtokollVorschau(value.JsonPfad);
    }

    /// <summary>
    /// Generates the observable property Fb2RxWavWiederanalyseAuswahlStatus. The initial text stays
    /// visible until a capture is marked.
    /// </summary>
    [ObservableProperty]
    private string _fb2RxWavWiederanalyseAuswahlStatus = "FB2-MVP-RX-WAV-Wiederanalyse-Auswahl: Kein Capture markiert.";

    partial void OnFb2MeshAutomatikFreigabeAktivChanged(bool value)
    {
        // The status is refreshed before logging, so the diagnostics entry records "Freigabe" or
        // "Sperre" together with the status text for the new state.
        AktualisiereFb2MeshAutomatikFreigabeStatus();
        FuegeDiagnoseHinzu(
            "FB2-Mesh",
            value ? "Freigabe" : "Sperre",
            Fb2MeshAutomatikStatus);
    }

    partial void OnMeshBakeIntervallMinutenChanged(int value)
    {
        // Allowed range is 1 to 30 minutes. For example, 45 is written back as 30, and the nested
        // call then schedules the next beacon starting from the current UTC time.
        var normalisiert = Math.Clamp(value, 1, 30);
        if (normalisiert != value)
        {
            MeshBakeIntervallMinuten = normalisiert;
            return;
        }

        SetzeNaechsteMeshBake(DateTimeOffset.UtcNow);
    }

    partial void OnMeshTtlMinutenChanged(int value)
    {
        // Allowed range is 1 to 1,440 minutes, at most one day.
        var normalisiert = Math.Clamp(value, 1, 1_440);
        if (normalisiert != value)
        {
            MeshTtlMinuten = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    partial void OnMeshMaximaleHopsChanged(int value)
    {
        var normalisiert = Math.Clamp(value, 1, 20);
        if (normalisiert != value)
        {
            MeshMaximaleHops = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    partial void OnMeshDuplikatMerkerMinutenChanged(int value)
    {
        // Allowed range is 5 to 240 minutes. An accepted value replaces the packet marker with a
        // new instance that uses the new window, so the previous instance and what it held are
        // dropped.
        var normalisiert = Math.Clamp(value, 5, 240);
        if (normalisiert != value)
        {
            MeshDuplikatMerkerMinuten = normalisiert;
            return;
        }

        _meshPaketMerker = new MeshPaketMerker(TimeSpan.FromMinutes(normalisiert), 600);
        AktualisiereMeshParameterStatus();
    }

    partial void OnMeshLinkAlterMinutenChanged(int value)
    {
        // Allowed range is 5 to 240 minutes. An accepted value prunes links by the new age limit
        // at the current time before the parameter status and mesh view are refreshed.
        var normalisiert = Math.Clamp(value, 5, 240);
        if (normalisiert != value)
        {
            MeshLinkAlterMinuten = normalisiert;
            return;
        }

        EntferneAlteMeshLinks(DateTimeOffset.UtcNow);
        AktualisiereMeshParameterStatus();
        AktualisiereMesh();
    }

    partial void OnMeshAusgangskorbWiederholMinutenChanged(int value)
    {
        // Allowed range is 1 to 60 minutes between outbox retries.
        var normalisiert = Math.Clamp(value, 1, 60);
        if (normalisiert != value)
        {
            MeshAusgangskorbWiederholMinuten = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    partial void OnMeshAusgangskorbMaximaleSendeversucheChanged(int value)
    {
        // Allowed range is 1 to 10 send attempts per outbox entry.
        var normalisiert = Math.Clamp(value, 1, 10);
        if (normalisiert != value)
        {
            MeshAusgangskorbMaximaleSendeversuche = normalisiert;
            return;
        }

        AktualisiereMeshParameterStatus();
    }

    partial void OnKanalFreiPruefungAktivChanged(bool value)
    {
        // The same refresh chain runs when the listening window is switched on or off.
        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb1HorchfensterAktivChanged(bool value)
    {
        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
        VersucheFb2MvpZweiStationenHarteTestTxFreigabeZuAktualisieren();
    }

    partial void OnFb1HorchfensterSekundenChanged(int value)
    {
        // Allowed range is 1 to 15 seconds. Unlike the two toggles above, an accepted value does
        // not try to update the two-station test TX release.
        var normalisiert = Math.Clamp(value, 1, 15);
        if (normalisiert != value)
        {
            Fb1HorchfensterSekunden = normalisiert;
            return;
        }

        AktualisiereKanalFreiStatus();
        AktualisiereEinfachFb2QsoAblauf();
        AktualisiereEinfachSendefreigabe();
        AktualisiereFb2MvpBetriebsfreigabe();
    }

    partial void OnKanalwaechterWartezeitSekundenChanged(int value)
    {
        // Allowed range is 5 to 120 seconds. An accepted value immediately re-checks whether the
        // channel watcher may resume.
        var normalisiert = Math.Clamp(value, 5, 120);
        if (normalisiert != value)
        {
            KanalwaechterWartezeitSekunden = normalisiert;
            return;
        }

        PruefeKanalwaechterWiederaufnahme();
    }

    partial void OnAusgewaehlteFb2MvpCaptureWavAufnahmeChanged(Fb2MvpCaptureWavAufnahmeZeile? value)
    {
        if (value is null)
        {
            Fb2MvpCaptureWavVerwaltungStatus = "FB2-MVP-Capture-WAV-Verwaltung: keine Aufnahme ausgewählt.";
            return;
        }

        // Selecting a recording only updates the status text; analysis is started separately by a
        // button.
        Fb2MvpCaptureWavVerwaltungStatus = $"FB2-MVP-Capture-WAV-Verwaltung: {value.Dateiname} ausgewählt; Analyse startet erst per Knopfdruck.";
    }

    partial void OnAusgewaehltesFb2MvpTrockenlaufProtokollChanged(Fb2MvpTrockenlaufProtokollZeile? value)
    {
        if (value is null)
        {
            Fb2MvpTrockenlaufProtokollHistorieStatus = "FB2-MVP-Trockenlauf-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        // Trockenlauf and hardware-test rows pass their Pfad, while the QSO and acceptance rows
        // above pass JsonPfad.
        LadeFb2MvpTrockenlaufProtokollVorschau(value.Pfad);
    }

    partial void OnAusgewaehltesHardwareTestProtokollChanged(HardwareTestProtokollZeile? value)
    {
        if (value is null)
        {
            HardwareTestProtokollHistorieStatus = "Praxistest-Protokoll-Historie: keine Datei ausgewählt.";
            return;
        }

        // A non-null selection loads the preview of the selected hardware-test protocol from its
        // path.
        LadeHardwareTestProtokollVorschau(value.Pfad);
    }
}
