/*
 * Packs one contributor's data from the detected installation folder into a zip placed in a chosen
 * folder. On load the form lists contributors that have a folder under RUTS and restores the last
 * destination from a one-line config file. A run, started by the button or Enter, validates both
 * inputs and builds a work folder under the current directory. It holds a shared .mdb, the
 * contributor's RUTS tree and, for each HRRAB18 to HRRAB22 folder, its files plus SQL Server
 * backups. The folder is then zipped, the zip moved to the destination and the folder deleted.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace HRExtractorBases
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Source RUTS folder of the chosen contributor, set at the start of each run and read by
        /// CopiarCarpetasRut.
        /// </summary>
        string pthOriRut;
        /// <summary>
        /// Matching RUTS folder inside the work folder; it must be set before CopiarCarpetasRut is
        /// called.
        /// </summary>
        string pthDstRut;
        /// <summary>
        /// Config file in the current directory, set at load and rewritten after each successful
        /// run.
        /// </summary>
        string pthCfg;


        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Focus is moved once the form is shown, so typing goes straight into the contributor box.
        /// </summary>
        private void Form1_Shown(object sender, EventArgs e) { cbbContrib.Focus(); }

        private void Form1_Load(object sender, EventArgs e)
        {
            // When this check fails the form closes at once, and the list and config are never
            // loaded.
            if (!Gen.ValidarRutaInstalacion())
            {
                MessageBox.Show("No se detectó HyperRenta Instalado");
                this.Close();
            }
            else
            {
                SetLstContribuyentes();
                SetVarFromConfig();
                CenterToScreen();
            }
        }

        /// <summary>
        /// Fills the combo only with contributors that have a data folder: a contributor is kept
        /// when its Rut contains any folder name under RUTS, so a folder 12345678 matches Rut
        /// 12345678 and also any longer Rut containing it.
        /// </summary>
        private void SetLstContribuyentes()
        {
            VarGlobal.lstCon = AccessDal.GetListContrib();

            List<string> lstDir = new List<string>();
            string pathRuts = Path.Combine(VarGlobal.rutaInstalacion, "RUTS");
            foreach (var dir in Directory.GetDirectories(pathRuts)) lstDir.Add(new DirectoryInfo(dir).Name);
            foreach (var x in VarGlobal.lstCon)
                if (lstDir.Any(x.Rut.Contains))
                    cbbContrib.Items.Add(x.RutNom);

            new AutoCompleteBehavior(cbbContrib);
        }

        private void SetVarFromConfig()
        {
            // Desktop is the default; the config overrides it only when it has exactly one line,
            // so an empty or two-line file keeps the desktop.
            txtPthDst.Text = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            pthCfg = Path.Combine(Environment.CurrentDirectory, "HRExtractorBases.cfg");
            if (File.Exists(pthCfg))
            {
                String[] csvData = File.ReadAllLines(pthCfg);
                if (csvData.Length == 1) txtPthDst.Text = csvData[0];
            }

        }

        private void CbbContrib_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter here runs only for a valid selection and otherwise does nothing, while Enter
            // in the path box always runs and lets validation report the problem.
            if (e.KeyCode == Keys.Enter && GetRutCbb() != "") EjecutarProceso();
        }

        private void TxtPthDst_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter) EjecutarProceso();
        }

        private void BtnEjecutar_Click(object sender, EventArgs e) { EjecutarProceso(); }

        private void BtnPthDst_Click(object sender, EventArgs e)
        {
            using (CommonOpenFileDialog dlg = new CommonOpenFileDialog { IsFolderPicker = true, InitialDirectory = txtPthDst.Text })
                if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
                    txtPthDst.Text = dlg.FileName;
        }

        /// <summary>
        /// Gives the text before the first hyphen only when the combo text equals a listed RutNom
        /// exactly: "12345678-9 NOMBRE" gives "12345678", and partial or free text gives "".
        /// </summary>
        private string GetRutCbb()
        {
            if (VarGlobal.lstCon.Any(x => x.RutNom == cbbContrib.Text))
                return cbbContrib.Text.Split('-')[0];
            return "";
        }

        /// <summary>
        /// Every path returns false, either after a warning or after a finished run. Checks go in
        /// order: contributor, its RUTS folder, destination text, destination folder; the first
        /// failure warns and focuses the control to correct.
        /// </summary>
        private bool EjecutarProceso()
        {
            string rut = GetRutCbb();
            pthOriRut = Path.Combine(VarGlobal.rutaInstalacion, "RUTS", rut);
            if (rut == "") return ReturnMessage("Debes Seleccionar un Contribuyente válido", cbbContrib);
            else if (!Directory.Exists(pthOriRut)) return ReturnMessage($"El directorio del RUT \"{rut}\" no existe", cbbContrib);
            else
            {
                string pth = txtPthDst.Text;
                if (pth == "") return ReturnMessage("Debes ingresar el Directorio de Destino", txtPthDst);
                else if (!Directory.Exists(pth)) return ReturnMessage($"El Directorio de Destino \"{pth}\" no existe", txtPthDst);
                else
                {
                    // The button shows progress and stays disabled until the finally block
                    // restores it.
                    btnEjecutar.Text = "Ejecutando...";
                    btnEjecutar.Enabled = false;

                    // The path is relative, so the work folder is created under the current
                    // directory and named after the full combo text.
                    string pthDst = $"HR-BASES {cbbContrib.Text}";

                    try
                    {
                        Directory.CreateDirectory(pthDst);

                        Directory.CreateDirectory(Path.Combine(pthDst, "PAR"));
                        File.Copy(Path.Combine(VarGlobal.rutaInstalacion, "PAR", "BD_HR_ADMIN.mdb"), Path.Combine(pthDst, "PAR", "BD_HR_ADMIN.mdb"), true);

                        Directory.CreateDirectory(Path.Combine(pthDst, "RUTS"));
                        pthDstRut = Path.Combine(pthDst, "RUTS", rut);
                        Directory.CreateDirectory(pthDstRut);
                        // Copies the whole contributor tree into pthDstRut, which was set and
                        // created just above.
                        CopiarCarpetasRut();

                        Directory.CreateDirectory(Path.Combine(pthDst, "BIN"));
                        // Each HRRAB folder from 18 to 22 is handled on its own: a missing .sdf,
                        // LOG folder or Enterprise.xml only skips that part.
                        for (int yy = 18; yy <= 22; yy++)
                        {
                            string dirBinDetYyOri = Path.Combine(VarGlobal.rutaInstalacion, "BIN", $"HRRAB{yy}");
                            string dirBinDetYyDst = Path.Combine(pthDst, "BIN", $"HRRAB{yy}");

                            string tmpSdf = $@"{dirBinDetYyOri}\HrRabCcBd.sdf";
                            if (File.Exists(tmpSdf))
                            {
                                Directory.CreateDirectory(dirBinDetYyDst);
                                File.Copy(tmpSdf, Path.Combine(dirBinDetYyDst, "HrRabCcBd.sdf"), true);
                            }

                            string tmpDirLogOri = Path.Combine(dirBinDetYyOri, "LOG");
                            string tmpDirLogDst = Path.Combine(dirBinDetYyDst, "LOG");
                            if (Directory.Exists(tmpDirLogOri))
                            {
                                Directory.CreateDirectory(tmpDirLogDst);
                                // Only files directly in LOG are copied, not subfolders; Replace
                                // maps each source path onto the target LOG folder.
                                foreach (var filePth in Directory.GetFiles(tmpDirLogOri, "*.*"))
                                    File.Copy(filePth, filePth.Replace(tmpDirLogOri, tmpDirLogDst), true);
                            }

                            string pthEnterpriseXmlDetYy = Path.Combine(dirBinDetYyOri, "Enterprise.xml");
                            if (File.Exists(pthEnterpriseXmlDetYy))
                            {
                                Directory.CreateDirectory(dirBinDetYyDst);
                                File.Copy(pthEnterpriseXmlDetYy, Path.Combine(dirBinDetYyDst, "Enterprise.xml"), true);

                                // Servidor, Usuario and Password are read from the source file's
                                // /configuration element and passed on before this year's two
                                // backups.
                                XmlDocument xml = new XmlDocument();
                                xml.LoadXml(File.ReadAllText(pthEnterpriseXmlDetYy));
                                XmlNode config = xml.DocumentElement.SelectSingleNode("/configuration");
                                string dataSource = config.SelectSingleNode("Servidor").InnerText;
                                string userId = config.SelectSingleNode("Usuario").InnerText;
                                string password = config.SelectSingleNode("Password").InnerText;
                                Gen.SetConnString_SqlServer(dataSource, userId, password);
                                // Both backups land in this year's folder; the second name carries
                                // the rut, so rut 12345678 gives HrRabBd_12345678.
                                BackupSql(yy, dirBinDetYyDst, "HrRabCcBd");
                                BackupSql(yy, dirBinDetYyDst, "HrRabBd_" + rut);
                            }
                        }


                        // pthDstZip is relative, so the zip is built in the current directory, and
                        // combining it with the destination gives the final path with the same
                        // name.
                        string pthDstZip = pthDst + ".zip";
                        string pthDstZipDesktop = Path.Combine(pth, pthDstZip);

                        // File.Move throws if the target exists, so an earlier zip with the same name
                        // is replaced. It goes before the zip is made: here an interrupted run may
                        // have left one, and the destination may be this same folder.
                        if (File.Exists(pthDstZip)) File.Delete(pthDstZip);
                        if (File.Exists(pthDstZipDesktop)) File.Delete(pthDstZipDesktop);

                        // Passing true keeps the work folder itself as the top entry inside the
                        // zip.
                        ZipFile.CreateFromDirectory(pthDst, pthDstZip, CompressionLevel.Optimal, true);

                        File.Move(pthDstZip, pthDstZipDesktop);

                        // Written only after success, as a single line, so SetVarFromConfig reuses
                        // it next time.
                        File.WriteAllLines(pthCfg, new string[] { pth });

                        MessageBox.Show("Proceso ejecutado correctamente", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    finally
                    {
                        // Also after a failure, so the button works again and no work folder stays.
                        if (Directory.Exists(pthDst)) Directory.Delete(pthDst, true);
                        btnEjecutar.Text = "Ejecutar";
                        btnEjecutar.Enabled = true;
                    }
                    btnEjecutar.Focus();
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs BACKUP DATABASE through SqlZ.ExcQry into a .bak in the current directory, then
        /// moves it into the year folder, replacing any older file there.
        /// </summary>
        private void BackupSql(int yy, string pthDst_yy, string bd)
        {
            try
            {
                // Years above 19 add a suffix: yy 21 turns HrRabCcBd into HrRabCcBd_21, while 18
                // and 19 keep the bare name.
                if (yy > 19) bd = bd + "_" + yy;
                string nomBak = bd + ".bak";
                string pthBak = Environment.CurrentDirectory + @"/" + nomBak;
                string pthBakDst = Path.Combine(pthDst_yy, nomBak);
                // Closing brackets are doubled inside the bracketed name and single quotes inside
                // the path literal, so those characters stay part of the T-SQL names.
                SqlZ.ExcQry("BACKUP DATABASE [" + bd.Replace("]", "]]") + "] TO DISK = '" + pthBak.Replace("'", "''") + "'", true);
                if (File.Exists(pthBakDst)) File.Delete(pthBakDst);
                File.Move(pthBak, pthBakDst);
            }
            // A backup that fails is left out of the zip, and the user is told which one.
            catch (Exception ex) { MessageBox.Show($"No se pudo respaldar la base de datos \"{bd}\": {ex.Message}", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }

        private void CopiarCarpetasRut()
        {
            // Folders are created first so each file copy below finds its target folder; Replace
            // rewrites the source prefix into the destination.
            foreach (string dirPath in Directory.GetDirectories(pthOriRut, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(pthOriRut, pthDstRut));

            foreach (string newPath in Directory.GetFiles(pthOriRut, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(pthOriRut, pthDstRut), true);
        }

        /// <summary>
        /// Shared by all validation failures: warns, focuses the control to correct and returns
        /// false for EjecutarProceso to pass on.
        /// </summary>
        private bool ReturnMessage(string m, Control ctl)
        {
            MessageBox.Show(m, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            ctl.Focus();
            return false;
        }

    }
}
