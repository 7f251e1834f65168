namespace Funkbruecke.App.ViewModels;

/// <summary>
/// Dienst der Reed-Solomon-Schicht, den das Hauptfenster-Modell einmal anlegt und hält. Die
/// Ansicht ruft bisher keine Operation darauf auf, daher trägt er noch keine Mitglieder.
/// </summary>
public sealed class ReedSolomonSchichtDienst
{
}
