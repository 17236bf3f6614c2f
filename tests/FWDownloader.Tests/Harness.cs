using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DspBootloader;
using sellaFen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FWDownloader.Tests
{
    /// <summary>A folder of the test's own, removed after it.</summary>
    public abstract class InTempFolder : IDisposable
    {
        /// <summary>
        /// A new folder with a random name under the temp path; xUnit makes one class instance per
        /// test, so no two tests share it.
        /// </summary>
        protected readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N"))).FullName;

        public virtual void Dispose()
        {
            // Recursive, so whatever the test left in the folder goes too.
            Directory.Delete(folder, true);
        }
    }

    /// <summary>Runs the program's main window on a thread with a WinForms message loop, as Program.Main does.</summary>
    static class Ui
    {
        /// <summary>
        /// Public and non-public, instance and static, so private fields and event handlers of the
        /// form can be reached.
        /// </summary>
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>
        /// Actions for the UI thread, run one at a time in the order they were added.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        /// <summary>
        /// Made on the first Run and kept for the rest of the process.
        /// </summary>
        private static Thread thread;

        /// <summary>
        /// Opens the main window and runs the body on the one UI thread that every test shares, as
        /// WinForms under Mono posts all worker completions to the first thread that pumped them.
        /// </summary>
        public static void Run(Action<OzFrmMain> body)
        {
            if (thread == null)
            {
                // The loop blocks on the queue without end; as a background thread it does not
                // keep the process alive.
                thread = new Thread(() =>
                {
                    // Completions posted from worker threads come back to this thread through this
                    // context.
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    foreach (Action action in work.GetConsumingEnumerable())
                        action();
                }) { IsBackground = true };
                // WinForms needs a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            Exception failure = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // Each Run is one queued action: a fresh window, shown, the body, then a close
                // unless the body already disposed it.
                work.Add(() =>
                {
                    try
                    {
                        using (OzFrmMain form = new OzFrmMain())
                        {
                            form.Show();
                            body(form);
                            if (!form.IsDisposed)
                                form.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Caught here so the UI thread lives on for the next test; the caller
                        // rethrows it.
                        failure = ex;
                    }
                    done.Set();
                });
                // Two minutes bounds the wait, since a modal box nobody answers would hold the UI
                // thread without end.
                if (!done.WaitOne(TimeSpan.FromMinutes(2)))
                    throw new TimeoutException("the UI thread is stuck, a modal window left open?");
            }
            // The inner exception's text goes into the message so the UI thread's stack shows in
            // the test output.
            if (failure != null)
                throw new Exception("on the UI thread: " + failure, failure);
        }

        /// <summary>Pumps the message loop until the condition holds; false when it never did.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The condition is checked before the clock, so one that already holds returns true at
            // once.
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                // DoEvents lets worker completions and timers run on this thread while the test
                // waits on it; the 10 ms sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Answers the modal windows that open next on this thread, one answer each, in order.</summary>
        public static void OnModal(params Action<Form>[] answers)
        {
            // Must be called before the call that opens the box, which holds the thread until
            // closed.
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            // A WinForms timer, so its ticks run on this thread, also while a modal box's own loop
            // is pumping.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                if (modal == null || queue.Count == 0)
                    return;
                // Remembered so a box still open after its answer does not take the next one; the
                // timer stops once every answer is used.
                answered.Add(modal);
                queue.Dequeue()(modal);
                if (queue.Count == 0)
                    timer.Stop();
            };
            timer.Start();
        }

        public static string MessageText(Form box)
        {
            return Get<string>(box, "msgbox_text");
        }

        public static void Press(Form form, string buttonText)
        {
            // Buttons among the form's controls come first, then those in its buttons field if it
            // has one; Get gives null when the field is missing, hence the empty array. First
            // throws when no button bears the text.
            form.Controls.OfType<Button>().Concat(Get<Button[]>(form, "buttons") ?? new Button[0])
                .First(b => b.Text == buttonText).PerformClick();
        }

        /// <summary>A menu click as the program sees it: the item reads as pressed while its handler runs.</summary>
        public static void Click(OzFrmMain form, ToolStripItem item, string handler)
        {
            Set(item, "is_pressed", true);
            Call(form, handler, item, EventArgs.Empty);
            Set(item, "is_pressed", false);
        }

        public static ToolStripItem MenuItem(OzFrmMain form, string menu, string text)
        {
            // Matches by text; throws when the menu has no such entry.
            return Get<ToolStripMenuItem>(form, menu).DropDownItems.Cast<ToolStripItem>().First(i => i.Text == text);
        }

        public static T Get<T>(object target, string name)
        {
            // Walks up the base types because GetField does not return private fields declared on
            // a base class; the first type declaring the name wins, and default(T) comes back when
            // none does.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Members);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            return default(T);
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target.GetType();
            // Unlike Get, the field must exist: with no match the walk reaches a null type and
            // throws.
            while (type.GetField(name, Members) == null)
                type = type.BaseType;
            type.GetField(name, Members).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            // Looked up on the runtime type only; handlers take the (sender, e) pair as args.
            return target.GetType().GetMethod(name, Members).Invoke(target, args);
        }

        public static string Status(OzFrmMain form)
        {
            return Get<ToolStripStatusLabel>(form, "ozStLbl").Text;
        }

        /// <summary>Connects the form to the DSP stand-in the way Connection > CAN > Connect does.</summary>
        public static void ConnectCan(OzFrmMain form, string adapter = "Softing virtual CAN")
        {
            Click(form, MenuItem(form, "connectCanToolStripMenuItem", adapter), "canDev_Click");
            // bProg turning enabled is taken as the sign the DSP was found; the status text goes
            // into the failure message.
            Assert.True(WaitFor(() => Get<Button>(form, "bProg").Enabled), "no DSP found: " + Status(form));
        }

        /// <summary>Download to Target, answering the EEPROM warning, until the download ends.</summary>
        public static string Download(OzFrmMain form)
        {
            // Only a BOOT_EE image gets its warning answered with OK, queued before the click
            // opens it.
            if (Get<TARGET_TYPE>(form, "imgType") == TARGET_TYPE.BOOT_EE)
                OnModal(box => Press(box, "OK"));
            Call(form, "bProg_Click", null, EventArgs.Empty);
            // bImg is enabled again when the download has ended, successful or not; up to 60
            // seconds.
            Assert.True(WaitFor(() => Get<Button>(form, "bImg").Enabled, 60), "download still running");
            return Status(form);
        }

        /// <summary>A CppHandler on an adapter, as bgCanInit_RunWorkerCompleted makes it.</summary>
        public static CppHandler Handler(OzCanDriverLib.CanDriver can, bool legacy, LogFile log = null)
        {
            // A new worker that reports progress, and a fresh LogFile when none is given.
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            log = log ?? new LogFile();
            return new CppHandler(ref can, legacy, ref worker, ref log);
        }

        /// <summary>Runs CppHandler.Search, which returns only once a DSP answers; null when none did.</summary>
        public static SearchResults? Search(CppHandler handler, int milliseconds = 3000)
        {
            // Run on a pool task so a search that never returns cannot hold the test; after the
            // wait the result is null and the task is left running.
            System.Threading.Tasks.Task<SearchResults> search = System.Threading.Tasks.Task.Run(() => handler.Search());
            return search.Wait(milliseconds) ? search.Result : (SearchResults?)null;
        }

        public static void ChooseImage(OzFrmMain form, TARGET_TYPE type, string file)
        {
            // Sets the image type and name fields and mirrors the name in txtImg.
            Set(form, "imgType", type);
            Set(form, "progImgName", file);
            Get<TextBox>(form, "txtImg").Text = file;
        }
    }

    /// <summary>
    /// The DSP bootloader stand-in on a port of the virtual CAN bus of its own (OZ_CANBUS_PORT
    /// points the adapters at it) and, when asked, as Modbus slave on a socat pseudo-terminal pair.
    /// </summary>
    sealed class Dsp : IDisposable
    {
        public readonly Bootloader Loader = new Bootloader();
        public readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// A folder of its own under the temp path, for the dump and the serial links, removed in
        /// Dispose.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dsp-" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly int Port = FreePort();
        public string SerialPort;
        private readonly CanBus can;
        private ModbusSlave modbus;
        private Process socat;

        public Dsp(uint bitRate = 250, ushort chip = 0xEF, bool serial = false)
        {
            Loader.BitRate = bitRate;
            Loader.ChipId = chip;
            Loader.DumpFolder = Path.Combine(Folder, "dump");
            Loader.Log = TextWriter.Synchronized(Log);
            // From here on, adapters that are created reach this bus.
            Environment.SetEnvironmentVariable("OZ_CANBUS_PORT", Port.ToString());
            can = new CanBus(Loader, Port);
            new Thread(can.Run) { IsBackground = true }.Start();
            // Without serial there is no socat and no Modbus slave.
            if (!serial)
                return;
            SerialPort = Path.Combine(Folder, "ttyDownloader");
            string dspEnd = Path.Combine(Folder, "ttyDsp");
            // socat links two pseudo-terminals: the downloader opens SerialPort and the slave
            // reads dspEnd.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + SerialPort + " pty,raw,echo=0,link=" + dspEnd) { UseShellExecute = false });
            // Waits up to 5 s for both links to appear.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(SerialPort) && File.Exists(dspEnd), 5000), "socat made no serial line");
            modbus = new ModbusSlave(Loader, dspEnd, 2);
            new Thread(modbus.Run) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick; the probe closes on return, so the port is free
            // but not reserved.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public int Commands(string name)
        {
            // Substring count over every logged line: "erased" matches any line containing it.
            lock (Loader.Log)
                return Log.ToString().Split('\n').Count(line => line.Contains(name));
        }

        /// <summary>The bytes of a memory space as the DSP dumped them at DISCONNECT.</summary>
        public Dictionary<uint, byte> Dump(string space)
        {
            return Hex.Read(Path.Combine(Loader.DumpFolder, space + ".hex"));
        }

        public void Dispose()
        {
            // Stops the bus, then the slave and socat if started, and last removes the folder with
            // its dumps.
            can.Dispose();
            if (modbus != null)
                modbus.Dispose();
            if (socat != null && !socat.HasExited)
                socat.Kill();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>A UDP relay between the adapters and the DSP stand-in that may alter frames on their way.</summary>
    sealed class CanTap : IDisposable
    {
        /// <summary>
        /// Bound to a free loopback port, which the constructor points adapters at.
        /// </summary>
        private readonly UdpClient socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));

        public CanTap(int dspPort, Func<byte[], byte[]> alter)
        {
            // adapter stays null until the first frame from the adapter side arrives.
            IPEndPoint dsp = new IPEndPoint(IPAddress.Loopback, dspPort), adapter = null;
            // Replaces the Dsp's value, so only adapters made after the tap go through it.
            Environment.SetEnvironmentVariable("OZ_CANBUS_PORT", ((IPEndPoint)socket.Client.LocalEndPoint).Port.ToString());
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        byte[] frame = socket.Receive(ref from);
                        // Frames from the DSP's port go unchanged to the last adapter endpoint
                        // seen; every other frame counts as the adapter's, records its sender and
                        // passes through alter first.
                        if (from.Port == dspPort)
                            socket.Send(frame, frame.Length, adapter);
                        else
                        {
                            adapter = from;
                            frame = alter(frame);
                            socket.Send(frame, frame.Length, dsp);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            socket.Close();
        }
    }

    /// <summary>Small TI COFF v2 images, and S-record files, made and read by the tests.</summary>
    static class Hex
    {
        public const ushort C2800 = 0x9D, C240 = 0x92;

        /// <summary>One loaded .text section of the given words at a word address, and a .bss beside it.</summary>
        public static string Coff(string folder, string name, ushort target, uint address, ushort[] words)
        {
            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            // Where the words start: a 22-byte file header, a 28-byte optional header and two
            // 48-byte section headers, 146 bytes in all.
            int data = 22 + 28 + 2 * 48;
            // The 28 written here matches the size of the optional header written on the next
            // line.
            w.Write((ushort)0xC2); w.Write((ushort)2); w.Write(0); w.Write(0); w.Write(0); w.Write((ushort)28); w.Write((ushort)0); w.Write(target);
            w.Write((ushort)0x108); w.Write((ushort)0); w.Write(0); w.Write(0); w.Write(0); w.Write(address); w.Write(address); w.Write(0);
            // .text gives words.Length as its size and the raw data at the offset above; .bss has
            // no raw data, offset 0.
            Section(w, ".text", address, (uint)words.Length, (uint)data, 0x20);
            Section(w, ".bss", 0x8000, 16, 0, 0x80);
            // The raw words follow the section headers, little-endian as BinaryWriter writes them.
            foreach (ushort word in words)
                w.Write(word);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        private static void Section(BinaryWriter w, string name, uint address, uint size, uint raw, uint flags)
        {
            // Padded to 8 NUL characters; each is written as one byte, keeping the section header
            // at 48 bytes.
            w.Write(name.PadRight(8, '\0').ToCharArray());
            w.Write(address); w.Write(address); w.Write(size); w.Write(raw);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0); w.Write(flags); w.Write((ushort)0); w.Write((ushort)0);
        }

        /// <summary>Where each word of a section lands: byte address word x 2, high byte first.</summary>
        public static Dictionary<uint, byte> Bytes(uint address, ushort[] words)
        {
            Dictionary<uint, byte> bytes = new Dictionary<uint, byte>();
            for (uint i = 0; i < words.Length; i++)
            {
                // Example: word 0x1100 at address 0x3E8000 gives bytes[0x7D0000] = 0x11 and
                // bytes[0x7D0001] = 0x00.
                bytes[2 * (address + i)] = (byte)(words[i] >> 8);
                bytes[2 * (address + i) + 1] = (byte)words[i];
            }
            return bytes;
        }

        public static ushort[] Words(int count, int first = 0x1100)
        {
            // Consecutive values from first, so Words(3) is 0x1100, 0x1101, 0x1102.
            return Enumerable.Range(first, count).Select(i => (ushort)i).ToArray();
        }

        /// <summary>An S-record file of the bytes from an address, 16 to an S2 record.</summary>
        public static string SRecords(string folder, string name, uint address, byte[] data)
        {
            // The S0 line and the S8 line added at the end are fixed text, the same in every file.
            List<string> lines = new List<string> { "S00600004844521B" };
            for (int at = 0; at < data.Length; at += 16)
            {
                // Count byte: data bytes plus 3 address bytes and 1 checksum, so 16 bytes give 20
                // (0x14) and a last record of 8 bytes gives 12.
                byte[] record = new[] { (byte)(Math.Min(16, data.Length - at) + 4), (byte)((address + at) >> 16), (byte)((address + at) >> 8), (byte)(address + at) }
                    .Concat(data.Skip(at).Take(16)).ToArray();
                // Checksum: the ones' complement of the low byte of the sum of count, address and
                // data bytes, as SRecords.Record computes it.
                lines.Add("S2" + BitConverter.ToString(record).Replace("-", "") + ((byte)~record.Sum(b => b)).ToString("X2"));
            }
            lines.Add("S804000000FB");
            string path = Path.Combine(folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>The data of the S2 records of a file, by address.</summary>
        public static Dictionary<uint, byte> Read(string file)
        {
            Dictionary<uint, byte> bytes = new Dictionary<uint, byte>();
            foreach (string line in File.ReadAllLines(file).Where(l => l.StartsWith("S2")))
            {
                // Characters 4 to 9 are the 24-bit address, after "S2" and the count byte.
                uint address = Convert.ToUInt32(line.Substring(4, 6), 16);
                // Data pairs run up to the last two characters, the checksum, which is skipped; a
                // later record overwrites an earlier one at the same address.
                for (int i = 10; i < line.Length - 2; i += 2)
                    bytes[address++] = Convert.ToByte(line.Substring(i, 2), 16);
            }
            return bytes;
        }
    }
}
