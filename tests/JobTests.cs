/*
 * Drives the ISP_GUI form through upgrade, verify, rollback, abort, file-loading and port-error
 * jobs, each against a python3 process that prints a serial port name; the device script keeps the
 * chip's flash in flash.bin. Each test runs in a fresh temp directory made current, so relative
 * files such as flash.bin and Rollback_TX.bin land there. Run types a port, clicks buttons and
 * pumps messages until the status settles. Started processes are tracked so Dispose can kill them
 * before the directory is removed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ExploreISP;
using Xunit;

/// <summary>
/// Each job of the updater's window, its buttons clicked, against the device stand-in in stubs/.
/// The tests of one class run one at a time: they share the current directory.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// A random name under the temp path, so each test instance gets its own empty directory.
    /// </summary>
    private readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    private readonly List<Process> m_Processes = new List<Process>();
    /// <summary>
    /// The form is created with the test instance, so no form state carries over from one test to
    /// the next.
    /// </summary>
    private readonly ISP_GUI m_Form = new ISP_GUI();

    public JobTests()
    {
        Directory.CreateDirectory(m_Dir);
        // Makes the relative names used below, such as flash.bin and Rollback_TX.bin, resolve
        // inside m_Dir for both the tests and the form.
        Environment.CurrentDirectory = m_Dir;
        m_Form.Show();
    }

    public void Dispose()
    {
        m_Form.Close();
        foreach (Process process in m_Processes)
        {
            process.Kill();
        }
        // Leaves m_Dir before the recursive delete, so the directory being removed is not the
        // current one.
        Environment.CurrentDirectory = Path.GetTempPath();
        Directory.Delete(m_Dir, true);
    }

    [Fact]
    public void UpgradeBacksUpTheChipThenProgramsTheImage()
    {
        byte[] earlier = Image(700, 7);
        byte[] image = Image(1300, 3);
        string port = StartDevice(earlier);
        Assert.True(m_Form.LoadFirmwareFile(WriteFile("fw.bin", ISP_GUI.TX_FILE_HEAD, image)));

        Assert.Equal("Upgrade succeed", Run(port, "Upgrade succeed", "m_StartBn"));
        // The 1300-byte image is expected in flash padded with 0xFF to 1536 bytes, the next
        // multiple of 512.
        Assert.Equal(Padded(image, 1536), File.ReadAllBytes("flash.bin").Take(1536));
        // The backup holds the TX head and then the first 1024 bytes of the earlier flash: 700
        // image bytes and 324 bytes of 0xFF from StartDevice.
        Assert.Equal(Encoding.ASCII.GetBytes(ISP_GUI.TX_FILE_HEAD).Concat(Padded(earlier, 1024)), File.ReadAllBytes("Rollback_TX.bin"));
        Assert.StartsWith("ISP-STUB 1.0", Find("m_VersionLabel").Text);
    }

    [Fact]
    public void VerifySucceedsAfterAnUpgradeThatSkippedTheBackup()
    {
        string port = StartDevice(Image(700, 7));
        m_Form.LoadFirmwareFile(WriteFile("fw.bin", ISP_GUI.TX_FILE_HEAD, Image(1300, 3)));
        ((CheckBox)Find("m_PassRollbackCheck")).Checked = true;

        Assert.Equal("Upgrade succeed", Run(port, "Upgrade succeed", "m_StartBn"));
        Assert.False(File.Exists("Rollback_TX.bin"));
        Assert.Equal("Verify succeed", Run(port, "Verify succeed", "m_VerifyBn"));
    }

    [Fact]
    public void VerifyNamesTheFirstBlockThatDiffers()
    {
        byte[] image = Image(1536, 3);
        byte[] flash = (byte[])image.Clone();
        // Flips byte 600, which lies in the second 512-byte block (bytes 512 to 1023), so the
        // expected status names block2.
        flash[600] ^= 1;
        string port = StartDevice(flash);
        m_Form.LoadFirmwareFile(WriteFile("fw.bin", ISP_GUI.TX_FILE_HEAD, image));

        Assert.Equal("Verify block2 failed!", Run(port, "Verify block2 failed!", "m_VerifyBn"));
    }

    [Fact]
    public void RollbackRestoresTheEarlierFirmwareFromItsFile()
    {
        byte[] earlier = Image(1024, 7);
        string port = StartDevice(Image(1536, 3));
        WriteFile("Rollback_RX.bin", ISP_GUI.RX_FILE_HEAD, earlier);

        // No Rollback_TX.bin exists, so this rollback must fail and leave the abort button
        // disabled.
        Assert.Equal("Rollback_TX.bin not found", Run(port, "Rollback_TX.bin not found", "m_RollbackBn"));
        Assert.False(Find("m_AbortBn").Enabled);
        Assert.Equal("Rollback succeed", Run(port, "Rollback succeed", "m_RollbackBn_RX"));
        Assert.False(m_Form.FirmwareFIleType);
        Assert.Equal(earlier, File.ReadAllBytes("flash.bin").Take(1024));
    }

    [Fact]
    public void AbortStopsTheRunningUpgrade()
    {
        string port = StartDevice(Image(700, 7));
        m_Form.LoadFirmwareFile(WriteFile("fw.bin", ISP_GUI.TX_FILE_HEAD, Image(1300, 3)));

        // Abort is clicked right after start, before any messages are pumped. The first 700 bytes
        // of flash must then be unchanged and no backup written.
        Assert.Equal("Stop update processing", Run(port, "Stop update processing", "m_StartBn", "m_AbortBn"));
        Assert.False(File.Exists("Rollback_TX.bin"));
        Assert.Equal(Image(700, 7), File.ReadAllBytes("flash.bin").Take(700));
    }

    [Fact]
    public void OpeningAFileTakesItsTypeFromTheHeadAndPadsTheImage()
    {
        Assert.True(m_Form.LoadFirmwareFile(WriteFile("rx.bin", ISP_GUI.RX_FILE_HEAD, Image(513, 5))));
        Assert.False(m_Form.FirmwareFIleType);
        // 513 bytes are padded to 1024, the next multiple of 512.
        Assert.Equal(1024, m_Form.m_Len);
        Assert.Equal(Padded(Image(513, 5), 1024), m_Form.m_pBuf_Analysis);

        Assert.True(m_Form.LoadFirmwareFile(WriteFile("tx.bin", ISP_GUI.TX_FILE_HEAD, Image(512, 3))));
        Assert.True(m_Form.FirmwareFIleType);

        Assert.False(m_Form.LoadFirmwareFile(WriteFile("other.bin", "AT-HDR-EX-70-2PS-ZZ", Image(1024, 3))));
        Assert.Equal("other.bin is no firmware file", Find("m_StatusLabel").Text);
        // A rejected file leaves the buffer from the last good load in place.
        Assert.Equal(Image(512, 3), m_Form.m_pBuf_Analysis);
    }

    [Fact]
    public void PortErrorsEndTheJob()
    {
        m_Form.LoadFirmwareFile(WriteFile("fw.bin", ISP_GUI.TX_FILE_HEAD, Image(512, 3)));
        // A pty that prints its name and then sleeps, so it never answers.
        string silent = StartProcess("-c \"import os, time; m, s = os.openpty(); print(os.ttyname(s), flush=True); time.sleep(60)\"");
        // A raw pty that writes back only the 0x81 bytes it reads and ignores all other bytes.
        string noBootMode = StartProcess("-c \"import os, tty; m, s = os.openpty(); tty.setraw(s); print(os.ttyname(s), flush=True); [os.write(m, c) for c in iter(lambda: os.read(m, 1), b'') if c == b'\\x81']\"");

        Assert.Equal("Fail to open COM port!", Run(Path.Combine(m_Dir, "no-such-port"), "Fail to open COM port!", "m_StartBn"));
        Assert.Equal("Boot connect failed!", Run(silent, "Boot connect failed!", "m_StartBn"));
        Assert.Equal("Boot connect failed!", Run(noBootMode, "Boot connect failed!", "m_StartBn"));
        Assert.Equal("Fail to open COM port!", Run("", "Fail to open COM port!", "m_VerifyBn"));
    }

    /// <summary>
    /// Types the port, clears the status, clicks the buttons and pumps messages until the status
    /// reads finalStatus and the port is closed, or 30 s pass. Returns the status.
    /// </summary>
    private string Run(string port, string finalStatus, params string[] buttons)
    {
        Find("m_ComPortBox").Text = port;
        // Cleared first so a status left by an earlier Run, such as the repeated "Boot connect
        // failed!", can't end the wait at once.
        Find("m_StatusLabel").Text = "";
        foreach (string button in buttons)
        {
            ((Button)Find(button)).PerformClick();
        }
        DateTime end = DateTime.Now.AddSeconds(30);
        // Waits for both the final status and a closed port, so a job counts as done only once the
        // form has let go of the port. On timeout the current status is returned and the caller's
        // assertion fails.
        while ((Find("m_StatusLabel").Text != finalStatus || m_Form.m_Port_Copy.IsOpen) && DateTime.Now < end)
        {
            // Pumps the message queue so the form's events and status updates run on this thread
            // while the test waits.
            Application.DoEvents();
            Thread.Sleep(10);
        }
        return Find("m_StatusLabel").Text;
    }

    private Control Find(string name)
    {
        // Searches nested controls too. Single throws if the name matches no control or more than
        // one.
        return m_Form.Controls.Find(name, true).Single();
    }

    private string StartDevice(byte[] flash)
    {
        // Fills the flash file out to 0x10000 bytes with 0xFF after the given contents.
        File.WriteAllBytes("flash.bin", Padded(flash, 0x10000));
        return StartProcess(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "isp_device.py") + " flash.bin");
    }

    /// <summary>
    /// Starts python3 with the arguments and returns the first line it prints: its port
    /// </summary>
    private string StartProcess(string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("python3", arguments);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        Process process = Process.Start(start);
        m_Processes.Add(process);
        // Blocks until the process prints its first line.
        return process.StandardOutput.ReadLine();
    }

    private static string WriteFile(string name, string head, byte[] image)
    {
        File.WriteAllBytes(name, Encoding.ASCII.GetBytes(head).Concat(image).ToArray());
        return name;
    }

    private static byte[] Image(int length, int step)
    {
        // Byte i is i*step+1, truncated to 8 bits. For example, Image(3, 7) gives 1, 8, 15, so
        // images with different steps differ from their first byte.
        return Enumerable.Range(0, length).Select(i => (byte)(i * step + 1)).ToArray();
    }

    private static byte[] Padded(byte[] image, int length)
    {
        // Appends 0xFF up to length. A length shorter than the image makes Enumerable.Repeat
        // throw.
        return image.Concat(Enumerable.Repeat((byte)0xFF, length - image.Length)).ToArray();
    }
}
