/*
 * Holds bindable view-model state: for every private field marked [ObservableProperty], the
 * CommunityToolkit.Mvvm source generator emits a public property named without the underscore and
 * with an upper-case first letter, such as Fb2MvpSendeauftragAmpelStatus, that raises
 * PropertyChanged on change. Code should write through those generated properties, because
 * assigning a field directly notifies no bound view.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    [ObservableProperty] private string _fb2MvpSendeauftragAmpelStatus;

    [ObservableProperty] private string _fb2MvpKettenstatus;

    [ObservableProperty] private string _fb2MvpKettenNaechsteAktion;

    [ObservableProperty] private string _fb2MvpRxNachweisStatus;

    [ObservableProperty] private string _fb2MvpRxNachweisBereit;

    [ObservableProperty] private string _fb2MvpRxNachweisNaechsteAktion;

    /// <summary>
    /// Bool fields start false until set. The generator also declares partial
    /// OnFb2MvpTestTxFreigegebenChanged hooks, which can react to changes.
    /// </summary>
    [ObservableProperty] private bool _fb2MvpTestTxFreigegeben;

    [ObservableProperty] private string _fb2MvpTestTxStatus;

    [ObservableProperty] private string _fb2MvpTestTxBereit;

    [ObservableProperty] private string _fb2MvpTestTxNaechsteAktion;

    [ObservableProperty] private string _fb2MvpGegenstationsRxStatus;

    [ObservableProperty] private string _fb2MvpGegenstationsRxBereit;

    [ObservableProperty] private string _fb2MvpGegenstationsRxNaechsteAktion;

    [ObservableProperty] private string _fb2MvpRueckmeldungStatus;

    [ObservableProperty] private string _fb2MvpRueckmeldungBereit;

    [ObservableProperty] private string _fb2MvpRueckmeldungRahmen;

    [ObservableProperty] private string _fb2MvpRueckmeldungNaechsteAktion;

    [ObservableProperty] private string _fb2MvpManuelleAntwortStatus;

    [ObservableProperty] private string _fb2MvpManuelleAntwortBereit;

    [ObservableProperty] private string _fb2MvpManuelleAntwortRahmen;

    [ObservableProperty] private string _fb2MvpManuelleAntwortNaechsteAktion;

    /// <summary>
    /// Like the other bool fields, this starts false.
    /// </summary>
    [ObservableProperty] private bool _fb2MvpManuellerAntwortSendeauftragFreigegeben;

    [ObservableProperty] private string _fb2MvpManuellerAntwortSendeauftragStatus;

    [ObservableProperty] private string _fb2MvpManuellerAntwortSendeauftragBereit;

    [ObservableProperty] private string _fb2MvpManuellerAntwortSendeauftragRahmen;

    [ObservableProperty] private string _fb2MvpManuellerAntwortSendeauftragNaechsteAktion;

    /// <summary>
    /// Like the other bool fields, this starts false.
    /// </summary>
    [ObservableProperty] private bool _fb2MvpAntwortEinzelschussFreigegeben;

    [ObservableProperty] private string _fb2MvpAntwortEinzelschussStatus;
}
