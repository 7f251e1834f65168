using Funkbruecke.Infrastructure.Audio;
using Xunit;

namespace Funkbruecke.Tests.Infrastructure;

/// <summary>
/// The main window lists audio devices while it starts; without Windows audio that must not fail.
/// </summary>
public sealed class WindowsAudioDienstTests
{
    [Fact]
    public void Ohne_Windows_Audio_bleibt_nur_der_Standardausgang()
    {
        if (OperatingSystem.IsWindows())
        {
            return;
        }

        using var dienst = new WindowsAudioDienst();

        Assert.Empty(dienst.ListeEingaenge());
        var ausgang = Assert.Single(dienst.ListeAusgaenge());
        Assert.Equal(-1, ausgang.Nummer);
    }
}
