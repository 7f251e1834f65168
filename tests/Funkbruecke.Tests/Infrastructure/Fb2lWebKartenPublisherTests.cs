using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Funkbruecke.Core.Kern;
using Funkbruecke.Infrastructure.Netz;
using Xunit;

namespace Funkbruecke.Tests.Infrastructure;

/// <summary>
/// Sends the program's own heartbeat through Fb2lWebKartenPublisher to the FB2L web map
/// stand-in (stubs/fb2l_webkarte.py), started on a free loopback port with an ingest token.
/// </summary>
public sealed class Fb2lWebKartenPublisherTests : IClassFixture<Fb2lWebKartenPublisherTests.Webkarte>
{
    private const string Token = "fb2l-test-token";
    private readonly Webkarte _webkarte;

    public Fb2lWebKartenPublisherTests(Webkarte webkarte)
    {
        _webkarte = webkarte;
    }

    [Fact]
    public async Task Heartbeat_mit_Token_wird_angenommen()
    {
        // The publisher trims the token, so blanks around it (as from an environment variable)
        // still match.
        var ergebnis = await new Fb2lWebKartenPublisher().SendeAsync(ErzeugeHeartbeat(), _webkarte.Endpunkt, $" {Token} ");

        Assert.True(ergebnis.Erfolgreich);
        Assert.Equal(200, ergebnis.Statuscode);
        Assert.Equal("FB2L-Webkarte aktualisiert: HTTP 200.", ergebnis.Meldung);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("falscher-token")]
    public async Task Heartbeat_ohne_oder_mit_falschem_Token_wird_abgelehnt(string? token)
    {
        var ergebnis = await new Fb2lWebKartenPublisher().SendeAsync(ErzeugeHeartbeat(), _webkarte.Endpunkt, token);

        Assert.False(ergebnis.Erfolgreich);
        Assert.Equal(401, ergebnis.Statuscode);
        Assert.Equal("FB2L-Webkarte abgelehnt: HTTP 401, Ingest-Token fehlt oder ist falsch.", ergebnis.Meldung);
    }

    // The neighbour's link towards this station names the own callsign as target; the own station
    // has no neighbour profile, and the heartbeat may still be sent.
    [Fact]
    public void Heartbeat_mit_Link_des_Nachbarn_zur_eigenen_Station_darf_gesendet_werden()
    {
        var jetzt = DateTimeOffset.UtcNow;
        var heartbeat = ErzeugeHeartbeat(new MeshLink("DL2XYZ", "DL1ABC", 75, 300, 8, 85, jetzt.AddSeconds(-20)));

        var pruefung = Fb2lWebHeartbeatPruefung.Bewerte(heartbeat);

        Assert.True(pruefung.DarfSenden, pruefung.Detail);
    }

    private static Fb2lWebHeartbeat ErzeugeHeartbeat(params MeshLink[] weitereLinks)
    {
        var jetzt = DateTimeOffset.UtcNow;
        var eigenesProfil = new MeshStationsProfilKurzpaket("DL1ABC", "Anna", "JO62QM", "Berlin", "FT-991A", "Dipol", "", jetzt.ToUnixTimeSeconds(), SoftwareVersion: "1.0");
        var nachbar = new MeshStationsProfilKurzpaket("DL2XYZ", "Bernd", "JO62RN", "Potsdam", "IC-7300", "Vertikal", "", jetzt.ToUnixTimeSeconds());
        var link = new MeshLink("DL1ABC", "DL2XYZ", 80, 250, 5, 90, jetzt.AddSeconds(-30));
        return Fb2lWebHeartbeatErzeuger.Erzeuge(eigenesProfil, [nachbar], [link, .. weitereLinks], jetzt, TimeSpan.FromMinutes(5), "2-FSK", "14.074 MHz", "Standard");
    }

    /// <summary>
    /// Runs stubs/fb2l_webkarte.py for the tests of this class and stops it afterwards.
    /// </summary>
    public sealed class Webkarte : IDisposable
    {
        private readonly Process _prozess;

        public Webkarte()
        {
            var port = FreierPort();
            var start = new ProcessStartInfo("python3")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.ArgumentList.Add(Path.Combine(FindeRepository(), "stubs", "fb2l_webkarte.py"));
            start.ArgumentList.Add("--port");
            start.ArgumentList.Add(port.ToString());
            start.ArgumentList.Add("--token");
            start.ArgumentList.Add(Token);
            _prozess = Process.Start(start) ?? throw new InvalidOperationException("python3 startet nicht.");
            // The request log on stderr is drained so the pipe never fills.
            _prozess.ErrorDataReceived += (_, _) => { };
            _prozess.BeginErrorReadLine();

            // The stand-in prints its "bereit" line only after its socket listens.
            var zeile = _prozess.StandardOutput.ReadLineAsync();
            if (!zeile.Wait(TimeSpan.FromSeconds(20)) || zeile.Result?.Contains("bereit") != true)
            {
                Dispose();
                throw new InvalidOperationException("Der FB2L-Webkarten-Stand-in meldet sich nicht bereit.");
            }

            Endpunkt = new Uri($"http://127.0.0.1:{port}/");
        }

        public Uri Endpunkt { get; }

        public void Dispose()
        {
            if (!_prozess.HasExited)
            {
                _prozess.Kill();
            }

            _prozess.WaitForExit();
            _prozess.Dispose();
        }

        private static int FreierPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindeRepository()
        {
            var ordner = new DirectoryInfo(AppContext.BaseDirectory);
            while (ordner is not null && !File.Exists(Path.Combine(ordner.FullName, "stubs", "fb2l_webkarte.py")))
            {
                ordner = ordner.Parent;
            }

            return ordner?.FullName ?? throw new DirectoryNotFoundException("stubs/fb2l_webkarte.py nicht gefunden.");
        }
    }
}
