/*
 * Controls a radio over a serial port with semicolon-terminated ASCII CAT commands.
 * YaesuCatBefehlssatz builds the command strings and parses the replies.
 * SerielleYaesuCatSchnittstelle writes one command and, when asked, reads up to the next ";".
 * YaesuCatSteuerung holds at most one such interface and runs each asynchronous operation on a
 * thread-pool task under a single lock, so a command and its reply never interleave with another.
 * VerbindeAsync must succeed before the other calls, and disconnecting tries to release PTT before
 * the port is disposed.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace Funkbruecke.Infrastructure.Cat;

/// <summary>
/// Kapselt den seriellen Anschluss und stellt einfache Befehl-Antwort-Aufrufe bereit.
/// </summary>
public sealed class SerielleYaesuCatSchnittstelle : IDisposable
{
    /// <summary>
    /// Owned by this instance and disposed only through Dispose.
    /// </summary>
    private readonly SerialPort _port;

    /// <summary>
    /// NewLine is ";" to match the reply terminator. The 800 ms read timeout makes ReadTo throw a
    /// TimeoutException when the radio stays silent, instead of blocking forever.
    /// </summary>
    public SerielleYaesuCatSchnittstelle(string portName, int baudrate = 9600)
    {
        _port = new SerialPort(portName, baudrate)
        {
            Encoding = Encoding.ASCII,
            NewLine = ";",
            ReadTimeout = 800,
            WriteTimeout = 800,
            DtrEnable = true,
            RtsEnable = true
        };
    }

    public bool IstOffen => _port.IsOpen;
    public string PortName => _port.PortName;
    public int Baudrate => _port.BaudRate;

    /// <summary>
    /// Does nothing if the port is already open. The fallback retries only once, with both lines
    /// off, and a second failure propagates to the caller.
    /// </summary>
    public void Oeffnen()
    {
        if (!IstOffen)
        {
            try
            {
                _port.Open();
            }
            catch (IOException) when (_port.DtrEnable || _port.RtsEnable)
            {
                // A port without DTR/RTS lines (e.g. a pseudo-terminal) fails to set them with
                // "Inappropriate ioctl for device"; open it without.
                _port.DtrEnable = false;
                _port.RtsEnable = false;
                _port.Open();
            }
        }
    }

    public string SendeBefehl(string befehl, bool antwortErwarten)
    {
        Oeffnen();
        // Drops stale bytes, such as a late reply to an earlier command, so that ReadTo returns
        // the reply to this command.
        _port.DiscardInBuffer();
        _port.Write(befehl);

        if (!antwortErwarten)
        {
            // Commands without a reply return an empty string, not null.
            return string.Empty;
        }

        // ReadTo strips the terminator, so it is appended again. The parsers check that a reply
        // ends with ";".
        return _port.ReadTo(";") + ";";
    }

    public void Schliessen()
    {
        if (IstOffen)
        {
            _port.Close();
        }
    }

    public void Dispose() => _port.Dispose();
}

/// <summary>
/// Enthält die bewusst kleine FT-991A-Befehlsauswahl für die Funkbrücke.
/// </summary>
public static class YaesuCatBefehlssatz
{
    public static string LeseVfoAFrequenz() => "FA;";
    public static string LeseVfoBFrequenz() => "FB;";
    public static string KopiereVfoANachB() => "AB;";
    public static string KopiereVfoBNachA() => "BA;";
    public static string TauscheVfos() => "SV;";

    /// <summary>
    /// The range check is inclusive, from 30 kHz to 450 MHz. A value outside it throws before
    /// anything is sent.
    /// </summary>
    public static string SetzeVfoAFrequenz(long frequenzHz)
    {
        if (frequenzHz is < 30_000 or > 450_000_000)
        {
            throw new ArgumentOutOfRangeException(nameof(frequenzHz), "Die Frequenz liegt außerhalb des geplanten FT-991A-Bereichs.");
        }

        // Always pads to the radio's nine digits with invariant culture, e.g. 14074000 becomes
        // "FA014074000;".
        return FormattableString.Invariant($"FA{frequenzHz:000000000};");
    }

    public static string LeseBetriebsart() => "MD0;";
    public static string SetzeDataUsb() => "MD0C;";
    public static string LesePttStatus() => "TX;";
    public static string SendePttEin() => "TX1;";
    public static string SendePttAus() => "TX0;";
    public static string LeseSmeter() => "SM0;";
    public static string LeseSwr() => "RM6;";
    public static string LeseLeistung() => "PC;";

    /// <summary>
    /// The range is inclusive. The value is zero-padded to three digits, so 50 becomes "PC050;".
    /// </summary>
    public static string SetzeLeistung(int watt)
    {
        if (watt is < 5 or > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(watt), "Die Leistung muss beim FT-991A zwischen 5 W und 100 W liegen.");
        }

        return FormattableString.Invariant($"PC{watt:000};");
    }

    public static string LeseTuner() => "AC;";
    public static string SetzeTuner(bool aktiv) => aktiv ? "AC002;" : "AC000;";

    public static long LeseFrequenzAusAntwort(string antwort)
        => LeseFrequenzAusAntwort(antwort, "FA");

    /// <summary>
    /// The text between the two-letter prefix and ";" must be 9 to 11 digits. For example,
    /// "FA014074000;" gives "014074000", which parses to 14074000. An empty reply fails the
    /// StartsWith check, so it throws a FormatException before the index is read.
    /// </summary>
    public static long LeseFrequenzAusAntwort(string antwort, string befehl)
    {
        if (befehl is not ("FA" or "FB"))
        {
            throw new ArgumentException("Nur FA- und FB-Frequenzantworten werden unterstützt.", nameof(befehl));
        }

        if (!antwort.StartsWith(befehl, StringComparison.Ordinal) || antwort[^1] != ';')
        {
            throw new FormatException($"Die CAT-Antwort enthält keine gültige {befehl}-Frequenz.");
        }

        var wert = antwort[2..^1];
        if (wert.Length is < 9 or > 11 || wert.Any(zeichen => !char.IsDigit(zeichen)))
        {
            throw new FormatException($"Die CAT-Antwort enthält keine gültige {befehl}-Frequenz.");
        }

        return long.Parse(wert, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Leading zeros are removed, so "MD0C;" gives "C", which maps to DATA-USB. An all-zero value
    /// becomes "0", which has no entry and returns "Mode 0". Codes with no entry are returned as
    /// "Mode" plus the code instead of throwing.
    /// </summary>
    public static string LeseBetriebsartAusAntwort(string antwort)
    {
        if (!antwort.StartsWith("MD", StringComparison.Ordinal) || antwort[^1] != ';')
        {
            throw new FormatException("Die CAT-Antwort enthält keine gültige Betriebsart.");
        }

        var wert = antwort[2..^1].TrimStart('0');
        if (string.IsNullOrWhiteSpace(wert))
        {
            wert = "0";
        }

        return wert.ToUpperInvariant() switch
        {
            "1" => "LSB",
            "2" => "USB",
            "3" => "CW-U",
            "4" => "FM",
            "5" => "AM",
            "6" => "RTTY-L",
            "7" => "CW-L",
            "8" => "DATA-LSB",
            "9" => "RTTY-U",
            "A" => "DATA-FM",
            "B" => "FM-N",
            "C" => "DATA-USB",
            "D" => "AM-N",
            "E" => "C4FM",
            _ => $"Mode {wert}"
        };
    }

    /// <summary>
    /// Everything between "PC" and ";" is parsed, so "PC050;" gives 50. A non-numeric body throws a
    /// FormatException.
    /// </summary>
    public static int LeseLeistungAusAntwort(string antwort)
    {
        if (!antwort.StartsWith("PC", StringComparison.Ordinal) || antwort[^1] != ';')
        {
            throw new FormatException("Die CAT-Antwort enthält keine gültige Leistungsangabe.");
        }

        return int.Parse(antwort[2..^1], CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Only the character before ";" is read, so "AC002;" gives "aktiv". For a bare "AC;", that
    /// character is 'C', which gives "unbekannt".
    /// </summary>
    public static string LeseTunerAusAntwort(string antwort)
    {
        if (!antwort.StartsWith("AC", StringComparison.Ordinal) || antwort[^1] != ';')
        {
            throw new FormatException("Die CAT-Antwort enthält keinen gültigen Tunerstatus.");
        }

        return antwort[^2] switch
        {
            '0' => "aus",
            '1' => "abgestimmt",
            '2' => "aktiv",
            _ => "unbekannt"
        };
    }

    /// <summary>
    /// Unlike the other parsers, this one returns null instead of throwing on a malformed reply.
    /// </summary>
    public static double? LeseSwrAusAntwort(string antwort)
    {
        if (!antwort.StartsWith("RM", StringComparison.Ordinal) || antwort[^1] != ';')
        {
            return null;
        }

        // The meter number after "RM" is skipped, so only the reading counts, e.g. "RM6015;"
        // gives 15.
        var ziffern = new string(antwort.Skip(3).Where(char.IsDigit).ToArray());
        // A reading of zero or one without digits gives null. Otherwise the reading is divided by
        // ten, clamped to at least 1.0 and rounded to one decimal. So 15 gives 1.5, and 5 gives
        // 0.5, which is clamped to 1.0.
        if (!int.TryParse(ziffern, CultureInfo.InvariantCulture, out var rohwert) || rohwert <= 0)
        {
            return null;
        }

        return Math.Round(Math.Max(1.0, rohwert / 10.0), 1);
    }
}

/// <summary>
/// Desktop-freie CAT-Fassade; die eigentlichen Dateizugriffe auf COM-Ports bleiben blockierend.
/// </summary>
public sealed class YaesuCatSteuerung : IDisposable
{
    /// <summary>
    /// Every access to the port goes through this lock.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Null while disconnected. TrenneOhneSperre sets it back to null.
    /// </summary>
    private SerielleYaesuCatSchnittstelle? _schnittstelle;

    public bool IstVerbunden => _schnittstelle?.IstOffen ?? false;
    public string PortName => _schnittstelle?.PortName ?? "";
    public int Baudrate => _schnittstelle?.Baudrate ?? 0;

    /// <summary>
    /// Any existing connection is closed first. A single VFO A read checks that the radio answers.
    /// The other snapshot fields are placeholders until LeseStatusAsync is called.
    /// </summary>
    public Task<CatMomentaufnahme> VerbindeAsync(string portName, int baudrate) => Task.Run(() =>
    {
        lock (_sync)
        {
            TrenneOhneSperre();
            _schnittstelle = new SerielleYaesuCatSchnittstelle(portName, baudrate);
            _schnittstelle.Oeffnen();
            var frequenz = _schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseVfoAFrequenz(), true);
            return new CatMomentaufnahme(YaesuCatBefehlssatz.LeseFrequenzAusAntwort(frequenz), "unbekannt", null, null, null, "unbekannt", frequenz);
        }
    });

    public Task TrenneAsync() => Task.Run(() =>
    {
        lock (_sync)
        {
            TrenneOhneSperre();
        }
    });

    /// <summary>
    /// The queries run in a fixed order under one lock. A failure in any of them except SWR faults
    /// the task.
    /// </summary>
    public Task<CatMomentaufnahme> LeseStatusAsync() => Task.Run(() =>
    {
        lock (_sync)
        {
            var schnittstelle = HoleSchnittstelle();
            var frequenz = schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseVfoAFrequenz(), true);
            var betriebsart = schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseBetriebsart(), true);
            var smeter = schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseSmeter(), true);
            var leistung = schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseLeistung(), true);
            var tuner = schnittstelle.SendeBefehl(YaesuCatBefehlssatz.LeseTuner(), true);
            // A failed SWR read gives "" instead of an exception. Below, it becomes a null Swr,
            // and Trim removes the trailing space it leaves in the raw text.
            var swr = VersucheZuLesen(schnittstelle, YaesuCatBefehlssatz.LeseSwr());

            // The S-meter is not parsed by YaesuCatBefehlssatz. It is built from all the digits in
            // the reply.
            var messwert = LeseMeterWert(smeter);
            return new CatMomentaufnahme(
                YaesuCatBefehlssatz.LeseFrequenzAusAntwort(frequenz),
                YaesuCatBefehlssatz.LeseBetriebsartAusAntwort(betriebsart),
                messwert,
                string.IsNullOrWhiteSpace(swr) ? null : YaesuCatBefehlssatz.LeseSwrAusAntwort(swr),
                YaesuCatBefehlssatz.LeseLeistungAusAntwort(leistung),
                YaesuCatBefehlssatz.LeseTunerAusAntwort(tuner),
                $"{frequenz} {betriebsart} {smeter} {leistung} {tuner} {swr}".Trim());
        }
    });

    public Task<long> LeseVfoBFrequenzAsync() => Task.Run(() =>
    {
        lock (_sync)
        {
            var antwort = HoleSchnittstelle().SendeBefehl(YaesuCatBefehlssatz.LeseVfoBFrequenz(), true);
            // "FB" is passed so that the prefix check matches the VFO B reply.
            return YaesuCatBefehlssatz.LeseFrequenzAusAntwort(antwort, "FB");
        }
    });

    /// <summary>
    /// An out-of-range frequency throws inside Task.Run. The call then returns a faulted task
    /// rather than throwing directly.
    /// </summary>
    public Task SetzeVfoAFrequenzAsync(long frequenzHz) => Task.Run(() =>
    {
        lock (_sync)
        {
            HoleSchnittstelle().SendeBefehl(YaesuCatBefehlssatz.SetzeVfoAFrequenz(frequenzHz), false);
        }
    });

    public Task SetzeDataUsbAsync() => Task.Run(() =>
    {
        lock (_sync)
        {
            HoleSchnittstelle().SendeBefehl(YaesuCatBefehlssatz.SetzeDataUsb(), false);
        }
    });

    public Task SetzeLeistungAsync(int watt) => Task.Run(() =>
    {
        lock (_sync)
        {
            HoleSchnittstelle().SendeBefehl(YaesuCatBefehlssatz.SetzeLeistung(watt), false);
        }
    });

    public Task SetzeTunerAsync(bool aktiv) => Task.Run(() =>
    {
        lock (_sync)
        {
            HoleSchnittstelle().SendeBefehl(YaesuCatBefehlssatz.SetzeTuner(aktiv), false);
        }
    });

    public Task KopiereVfoANachBAsync() => SendeEinfachenBefehlAsync(YaesuCatBefehlssatz.KopiereVfoANachB());
    public Task KopiereVfoBNachAAsync() => SendeEinfachenBefehlAsync(YaesuCatBefehlssatz.KopiereVfoBNachA());
    public Task TauscheVfosAsync() => SendeEinfachenBefehlAsync(YaesuCatBefehlssatz.TauscheVfos());

    public Task SetzePttAsync(bool aktiv) => Task.Run(() =>
    {
        lock (_sync)
        {
            var befehl = aktiv ? YaesuCatBefehlssatz.SendePttEin() : YaesuCatBefehlssatz.SendePttAus();
            HoleSchnittstelle().SendeBefehl(befehl, false);
        }
    });

    /// <summary>
    /// The text is forwarded unchecked. When a reply is expected, it is returned including its ";".
    /// </summary>
    public Task<string> SendeRohbefehlAsync(string befehl, bool antwortErwarten) => Task.Run(() =>
    {
        lock (_sync)
        {
            return HoleSchnittstelle().SendeBefehl(befehl, antwortErwarten);
        }
    });

    private Task SendeEinfachenBefehlAsync(string befehl) => Task.Run(() =>
    {
        lock (_sync)
        {
            HoleSchnittstelle().SendeBefehl(befehl, false);
        }
    });

    /// <summary>
    /// Synchronous, but it takes the same lock, so it waits for any operation that is running.
    /// </summary>
    public void Dispose()
    {
        lock (_sync)
        {
            TrenneOhneSperre();
        }
    }

    /// <summary>
    /// Throws when there is no interface or its port has been closed.
    /// </summary>
    private SerielleYaesuCatSchnittstelle HoleSchnittstelle()
    {
        if (_schnittstelle?.IstOffen != true)
        {
            throw new InvalidOperationException("CAT ist nicht verbunden.");
        }

        return _schnittstelle;
    }

    /// <summary>
    /// The caller must already hold _sync. The interface is disposed and cleared even when
    /// releasing PTT fails.
    /// </summary>
    private void TrenneOhneSperre()
    {
        if (_schnittstelle is null)
        {
            return;
        }

        try
        {
            if (_schnittstelle.IstOffen)
            {
                // PTT sollte beim Trennen immer losgelassen werden.
                _schnittstelle.SendeBefehl(YaesuCatBefehlssatz.SendePttAus(), false);
            }
        }
        catch (Exception)
        {
            // Fehler beim Loslassen der PTT verhindern das Trennen nicht.
        }

        _schnittstelle.Dispose();
        _schnittstelle = null;
    }

    /// <summary>
    /// All digits are concatenated, including the meter number after "SM". Because that number is
    /// "0", "SM0123;" gives "0123", which is 123. No digits, or too many to fit an int, gives null.
    /// </summary>
    private static int? LeseMeterWert(string antwort)
    {
        var ziffern = new string(antwort.Where(char.IsDigit).ToArray());
        return int.TryParse(ziffern, out var ergebnis) ? ergebnis : null;
    }

    /// <summary>
    /// Any exception, including a read timeout, is swallowed and gives an empty string.
    /// </summary>
    private static string VersucheZuLesen(SerielleYaesuCatSchnittstelle schnittstelle, string befehl)
    {
        try
        {
            return schnittstelle.SendeBefehl(befehl, true);
        }
        catch (Exception)
        {
            return "";
        }
    }
}

/// <summary>
/// Gesammelte Radiodaten aus einer oder mehreren CAT-Antworten.
/// </summary>
public sealed record CatMomentaufnahme(
    long FrequenzHz,
    string Betriebsart,
    int? Smeter,
    double? Swr,
    int? LeistungWatt,
    string TunerStatus,
    string LetzteAntwort);
