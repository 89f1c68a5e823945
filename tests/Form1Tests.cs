/*
 * Tests drive Form1 end to end. The constructor gives each test an empty scratch folder as the
 * current directory. Instalar copies the stub installation there and starts SqlServer.exe under
 * mono on a free loopback port, which it writes into every Enterprise.xml. Abrir runs the form in
 * its own message loop, runs a test action once the form is shown, and uses a timer to collect and
 * close message boxes; Ejecutar and Extraer build on it to fill the form, click run and read the
 * zip. Dispose kills the server, restores the directory and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace HRExtractorBases.Tests
{
    // Each test runs Form1 as Program does, in a scratch current folder that holds the installation
    // (App.config's RutaInstalacion), the cfg and the program's work files.
    public class Form1Tests : IDisposable
    {
        const string Andes = "76123456-7 Comercial Los Andes Ltda.";
        const string Juan = "12345678-5 Juan Pérez Muñoz";
        /// <summary>
        /// Climbs four levels from the test binary folder to reach the folder that holds stubs; a
        /// different build output depth would break every stub path.
        /// </summary>
        static readonly string raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Every test reuses this one folder and the constructor wipes it, which works because
        /// xUnit runs the tests of one class one after another.
        /// </summary>
        const string dir = "/tmp/HRExtractorBases.Tests";
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory
        /// before the constructor changes it.
        /// </summary>
        readonly string anterior = Environment.CurrentDirectory;
        /// <summary>
        /// Stays null unless Instalar ran, which is why Dispose checks it.
        /// </summary>
        Process servidor;

        public Form1Tests()
        {
            // Clears anything left from an earlier run, which would otherwise show up in listings
            // such as the one in EjecutarArmaElZipConArchivosYRespaldos.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            if (servidor != null) servidor.Kill();
            Environment.CurrentDirectory = anterior;
            Directory.Delete(dir, true);
        }

        // Copies stubs/instalacion here and starts the SQL Server stand-in on a free port, written
        // into the copy's Enterprise.xml files.
        void Instalar()
        {
            string ori = Path.Combine(raiz, "stubs", "instalacion");
            foreach (string d in Directory.GetDirectories(ori, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory("instalacion" + d.Substring(ori.Length));
            foreach (string f in Directory.GetFiles(ori, "*", SearchOption.AllDirectories))
                File.Copy(f, "instalacion" + f.Substring(ori.Length));

            // Binding to port 0 makes the OS pick a free port; the listener is stopped at once so
            // the server process can bind that port.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            foreach (string xml in Directory.GetFiles("instalacion/BIN", "Enterprise.xml", SearchOption.AllDirectories))
                File.WriteAllText(xml, File.ReadAllText(xml).Replace(">localhost<", $">127.0.0.1,{port}<"));
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SqlServer.exe");
            servidor = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" hrsql hr.2021 \"{raiz}/stubs/SqlServer/data\" {port}") { UseShellExecute = false });
            // Polls up to 100 times, 100 ms apart; once i reaches 100 the when filter no longer
            // matches and the SocketException fails the test.
            for (int i = 0; ; i++)
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
        }

        // Runs the form; accion runs once it is shown, and what it throws is thrown here. Each
        // message box is closed by a timer and its text returned.
        static List<string> Abrir(Action<Form1> accion)
        {
            List<string> msgs = new List<string>();
            Exception error = null;
            Form1 form = new Form1();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList takes a snapshot first, because closing a form changes
                    // Application.OpenForms while it is being enumerated; the type and field names
                    // are read by reflection as they appear at run time.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        msgs.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                        f.Close();
                    }
                };
                // Shown fires inside the message loop, so modal message boxes opened by accion run
                // their own loops, and the timer ticks there close them.
                form.Shown += (s, e) =>
                {
                    try { accion(form); }
                    catch (Exception ex) { error = ex; }
                    // Closing the main form is what makes Application.Run return.
                    form.Close();
                };
                timer.Start();
                Application.Run(form);
            }
            if (error != null) throw error;
            return msgs;
        }

        /// <summary>
        /// Looks only at the form's direct children, by Name.
        /// </summary>
        static T Ctl<T>(Form f, string nombre) where T : Control { return (T)f.Controls[nombre]; }

        static void Ejecutar(Form f, string contrib, string destino)
        {
            Ctl<ComboBox>(f, "cbbContrib").Text = contrib;
            Ctl<TextBox>(f, "txtPthDst").Text = destino;
            Ctl<Button>(f, "btnEjecutar").PerformClick();
        }

        // Runs Ejecutar for contrib into ./destino, checks the warnings (up to their ':') before the
        // success message, and returns the zip's entries.
        Dictionary<string, string> Extraer(string contrib = Andes, params string[] avisos)
        {
            Directory.CreateDirectory("destino");
            // Splitting at the first ':' compares only the text before any detail, and the success
            // message must come last; with no avisos the only accepted result is that one message.
            Assert.Equal(avisos.Concat(new[] { "Proceso ejecutado correctamente" }), Abrir(f => Ejecutar(f, contrib, Path.GetFullPath("destino"))).Select(m => m.Split(':')[0]));
            using (ZipArchive zip = ZipFile.OpenRead($"destino/HR-BASES {contrib}.zip"))
                return zip.Entries.ToDictionary(e => e.FullName, e => new StreamReader(e.Open()).ReadToEnd());
        }

        [Fact]
        public void SinInstalacionAvisaYCierra()
        {
            // Mono still raises Shown, on the form already closed and disposed.
            bool abierto = false;
            // Nothing was installed, so the only expected message is the missing-installation one,
            // and the action must see an already disposed form.
            Assert.Equal(new[] { "No se detectó HyperRenta Instalado" }, Abrir(f => abierto = !f.IsDisposed));
            Assert.False(abierto);
        }

        [Fact]
        public void ListaSoloContribuyentesConCarpetaEnRuts()
        {
            Instalar();
            Abrir(f => Assert.Equal(new[] { Andes, Juan }, Ctl<ComboBox>(f, "cbbContrib").Items.Cast<string>()));
        }

        [Fact]
        public void SugiereDesdeLosItemsDelCombo()
        {
            Instalar();
            Abrir(f => Assert.Equal(AutoCompleteSource.ListItems, Ctl<ComboBox>(f, "cbbContrib").AutoCompleteSource));
        }

        [Fact]
        public void DestinoDelCfgSoloConUnaLinea()
        {
            Instalar();
            // With one line the cfg supplies the destination; with two lines the Desktop folder is
            // used instead.
            File.WriteAllLines("HRExtractorBases.cfg", new[] { "/srv/respaldos" });
            Abrir(f => Assert.Equal("/srv/respaldos", Ctl<TextBox>(f, "txtPthDst").Text));
            File.WriteAllLines("HRExtractorBases.cfg", new[] { "/srv/respaldos", "/otro" });
            Abrir(f => Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Ctl<TextBox>(f, "txtPthDst").Text));
        }

        [Fact]
        public void EjecutarArmaElZipConArchivosYRespaldos()
        {
            Instalar();
            Directory.CreateDirectory("destino");
            // A dummy file with the zip's name; Extraer can open the result as an archive only if
            // the run replaced it.
            File.WriteAllText($"destino/HR-BASES {Andes}.zip", "zip anterior");
            Dictionary<string, string> zip = Extraer();

            string inst = Path.GetFullPath("instalacion") + "/";
            // Expected entries are every installed file except those under Juan's RUTS folder,
            // plus four backups named with the Andes RUT.
            List<string> esperado = Directory.GetFiles("instalacion", "*", SearchOption.AllDirectories)
                .Select(p => Path.GetFullPath(p).Substring(inst.Length)).Where(p => !p.StartsWith("RUTS/12345678")).ToList();
            esperado.AddRange(new[] { "BIN/HRRAB19/HrRabCcBd.bak", "BIN/HRRAB19/HrRabBd_76123456.bak", "BIN/HRRAB21/HrRabCcBd_21.bak", "BIN/HRRAB21/HrRabBd_76123456_21.bak" });
            Assert.Equal(esperado.Select(p => $"HR-BASES {Andes}/{p}").OrderBy(p => p), zip.Keys.OrderBy(p => p));
            // Each backup must hold exactly the text of the .mdf with the same base name in the
            // server data folder.
            foreach (string bak in esperado.Where(p => p.EndsWith(".bak")))
                Assert.Equal(File.ReadAllText($"{raiz}/stubs/SqlServer/data/{Path.GetFileNameWithoutExtension(bak)}.mdf"), zip[$"HR-BASES {Andes}/{bak}"]);

            // After a successful run the cfg holds only the full destination path.
            Assert.Equal(new[] { Path.GetFullPath("destino") }, File.ReadAllLines("HRExtractorBases.cfg"));
            // No work folders or .bak files may be left in the current folder.
            Assert.Equal(new[] { "destino", "instalacion" }, Directory.GetDirectories(".").Select(Path.GetFileName).OrderBy(p => p));
            Assert.Empty(Directory.GetFiles(".", "*.bak"));
        }

        [Fact]
        public void AvisosEnOrdenSinZip()
        {
            Instalar();
            Directory.CreateDirectory("destino");
            List<string> msgs = Abrir(f =>
            {
                // A bare RUT that matches no combo item is rejected.
                Ejecutar(f, "76123456-7", "destino");
                // The combo was already filled, so Andes is still listed, but its folder check
                // fails.
                Directory.Delete("instalacion/RUTS/76123456", true);
                Ejecutar(f, Andes, "destino");
                Ejecutar(f, Juan, "");
                Ejecutar(f, Juan, "no-existe");
            });
            Assert.Equal(new[] { "Debes Seleccionar un Contribuyente válido", "El directorio del RUT \"76123456\" no existe",
                "Debes ingresar el Directorio de Destino", "El Directorio de Destino \"no-existe\" no existe" }, msgs);
            // None of the four attempts may produce a zip.
            Assert.Empty(Directory.GetFiles(".", "*.zip", SearchOption.AllDirectories));
        }

        [Fact]
        public void RespaldoRechazadoSeOmite()
        {
            Instalar();
            string xml = "instalacion/BIN/HRRAB21/Enterprise.xml";
            // Only HRRAB21's file is changed, so HRRAB19's shared backup still succeeds and is the
            // only .bak kept.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("hr.2021", "mala"));
            // The stand-in has no database of Juan's, so those backups are refused too.
            Dictionary<string, string> zip = Extraer(Juan, "No se pudo respaldar la base de datos \"HrRabBd_12345678\"",
                "No se pudo respaldar la base de datos \"HrRabCcBd_21\"", "No se pudo respaldar la base de datos \"HrRabBd_12345678_21\"");
            Assert.Equal(new[] { $"HR-BASES {Juan}/BIN/HRRAB19/HrRabCcBd.bak" }, zip.Keys.Where(k => k.EndsWith(".bak")));
        }
    }
}
