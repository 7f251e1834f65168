namespace Funkbruecke.App.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Eigenes Rufzeichen, normalisiert aus <see cref="StationsRufzeichen"/>
    /// mit dem Default-Rufzeichen als Rueckfall.
    /// </summary>
    private string EigenesRufzeichen => NormalisiereRufzeichen(StationsRufzeichen, StandardEigenesRufzeichen);
}
