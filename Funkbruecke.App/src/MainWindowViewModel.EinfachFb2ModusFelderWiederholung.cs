/*
 * Holds the observable text fields that the simple view shows for FB2 mode selection, acceptance,
 * station role, coupling, receive, direct-send and send-engine states, and reacts when the simple
 * mode choice changes. Each [ObservableProperty] field becomes a generated property that raises
 * change notifications, and most start from fixed status or text constants. A new mode choice is
 * normalized and compared with the stored mode setting. It is then either only mirrored into
 * Fb2Moduswahl, rolled back when hardware acquisition is deferred, or persisted.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia.Threading;
using Funkbruecke.Configuration;
using Funkbruecke.Messaging.Transfer;
using CommunityToolkit.Mvvm.ComponentModel;
using Funkbruecke.Messaging;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Texts for the hardware TX/RX and field-evidence acceptance steps, each starting at its
    /// pending or next-action constant.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2HardwareTxRxAbnahmeNaechsteAktion =
        Fb2ModuswahlEinfachText.TxRxNaechsteAktion;

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeStatus =
        Fb2FeldnachweisAbnahmeStatus.AusstehendVorOrt;

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeDetail =
        Fb2ModuswahlEinfachText.FeldnachweisDetailAusstehend;

    [ObservableProperty]
    private string einfachFb2FeldnachweisAbnahmeNaechsteAktion =
        Fb2ModuswahlEinfachText.FeldnachweisNaechsteAktion;

    [ObservableProperty]
    private string einfachStationsrolle =
        EinfachStationsvorlauf.RolleEinrichtung;

    [ObservableProperty]
    private string einfachStationsrolleStatus = Fb2EinfachModusText.StatusOffen;

    [ObservableProperty]
    private string einfachStationsrolleDetail = EinfachStationsvorlauf.RolleAbgleichStart;

    [ObservableProperty]
    private string einfachFb2MvpKopplungStatus = Fb2MvpKopplungStatus.Offen;

    [ObservableProperty]
    private string einfachFb2MvpKopplungDetail = Fb2CustomerUxText.MvpKopplungDetailLeer;

    [ObservableProperty]
    private string einfachFb2MvpKopplungNaechsteAktion = Fb2CustomerUxText.MvpKopplungNaechsteAktionOffen;

    [ObservableProperty]
    private string einfachFb2RxNutzdatenStatus = Fb2RxNutzdatenStatus.Offen;

    [ObservableProperty]
    private string einfachFb2RxNutzdatenDetail = Fb2CustomerUxText.RxNutzdatenDetailOffen;

    [ObservableProperty]
    private string einfachFb2RxNutzdatenNaechsteAktion =
        Fb2CustomerUxText.RxNutzdatenNaechsteAktionOffen;

    [ObservableProperty]
    private string einfachFb2RxHaertungStatus = Fb2RxHaertungStatus.Offen;

    [ObservableProperty]
    private string einfachFb2RxHaertungDetail = Fb2CustomerUxText.RxHaertungDetailOffen;

    [ObservableProperty]
    private string einfachFb2DirektTxStatus = Fb2DirektTxStatus.Offen;

    [ObservableProperty]
    private string einfachFb2DirektTxDetail = Fb2CustomerUxText.DirektTxDetailOffen;

    [ObservableProperty]
    private string einfachFb2SendemotorPraxisStatus = Fb2SendemotorPraxisStatus.Offen;

    [ObservableProperty]
    private string einfachFb2SendemotorPraxisDetail = Fb2CustomerUxText.SendemotorDetailOffen;

    /// <summary>
    /// Starts at ModuswahlAuto, and the generated EinfachFb2Moduswahl setter calls
    /// OnEinfachFb2ModuswahlChanged below.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2Moduswahl = ModuswahlAuto;

    /// <summary>
    /// This field and the status and detail fields after it have no initializer, so they stay null
    /// until assigned.
    /// </summary>
    [ObservableProperty]
    private string einfachFb2ModuswahlStatus;

    [ObservableProperty]
    private string einfachFb2ModusPraxisStatus;

    [ObservableProperty]
    private string einfachFb2ModusPraxisDetail;

    [ObservableProperty]
    private string einfachFb2AdaptiveModusStatus;

    [ObservableProperty]
    private string einfachFb2AdaptiveModusDetail;

    [ObservableProperty]
    private string einfachFb2DirektPruefungStatus;

    [ObservableProperty]
    private string einfachFb2DirektPruefungDetail;

    [ObservableProperty]
    private string einfachFb2ReaktionsStatus;

    [ObservableProperty]
    private string einfachFb2ReaktionsDetail;

    partial void OnEinfachFb2ModuswahlChanged(string value)
    {
        // Normalizing first lets the comparison below see one canonical spelling of the chosen
        // mode.
        var zielModus = Fb2EinfachModusProjektion.Normalisiere(value);
        var aktuellerModus = _fb2Moduseinstellung.Moduseinstellung;
        // Choosing the mode that is already stored switches nothing. It only brings Fb2Moduswahl
        // in line if that differs, for example after a rollback.
        if (string.Equals(
                aktuellerModus,
                zielModus,
                StringComparison.OrdinalIgnoreCase))
        {
            if (!string.Equals(Fb2Moduswahl, zielModus, StringComparison.OrdinalIgnoreCase))
                Fb2Moduswahl = zielModus;
            return;
        }

        // The second argument tells the switch whether at least one system hardware radio exists
        // or is being acquired.
        var fortschritt = _fb2Moduseinstellung.Umschalten(
            zielModus,
            HatZumindestEinSystemhardwarefunkgeraetOderWirdErworben());
        // The switch was held back for hardware acquisition, so the selection returns to the
        // stored mode, and the hint is shown as hardware status, as save status and in the closing
        // config dialog.
        if (fortschritt.Status == Fb2ModuseinstellungStatus.HardwareerwerbZurueckstellen)
        {
            // The rollback is queued on the UI thread instead of assigned here, so it runs after
            // this handler returns. It re-enters this handler with the old mode, which takes the
            // early-return branch when it matches the stored setting.
            _ = Dispatcher.UIThread.InvokeAsync(
                () => EinfachFb2Moduswahl = aktuellerModus);
            Fb2Moduswahl = aktuellerModus;
            SetHardwareStatus(fortschritt.Hinweis);
            SetSaveStatus(fortschritt.Hinweis);
            CloseConfigDialog(
                fortschritt.Hinweis,
                KonfigurationsKundentext.EinfachFunkErworbenUndEingetragenText);
            return;
        }

        // Any other status is persisted together with the given reason text.
        PersistFb2Moduswahl(fortschritt, "Einfach-FB2 in den Schreibpfad übernehmen");
    }
}
