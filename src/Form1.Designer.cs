namespace HRExtractorBases
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.label2 = new System.Windows.Forms.Label();
            this.txtPthDst = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnEjecutar = new System.Windows.Forms.Button();
            this.btnPthDst = new System.Windows.Forms.Button();
            this.cbbContrib = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(45, 55);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 17);
            this.label2.TabIndex = 2;
            this.label2.Text = "Seleccione Contribuyente:";
            // 
            // txtPthDst
            // 
            this.txtPthDst.Location = new System.Drawing.Point(242, 115);
            this.txtPthDst.Name = "txtPthDst";
            this.txtPthDst.Size = new System.Drawing.Size(279, 22);
            this.txtPthDst.TabIndex = 3;
            this.txtPthDst.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TxtPthDst_KeyDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(45, 118);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(145, 17);
            this.label4.TabIndex = 6;
            this.label4.Text = "Ruta Archivo Destino:";
            // 
            // btnEjecutar
            // 
            this.btnEjecutar.Location = new System.Drawing.Point(242, 177);
            this.btnEjecutar.Name = "btnEjecutar";
            this.btnEjecutar.Size = new System.Drawing.Size(123, 28);
            this.btnEjecutar.TabIndex = 4;
            this.btnEjecutar.Text = "Ejecutar";
            this.btnEjecutar.UseVisualStyleBackColor = true;
            this.btnEjecutar.Click += new System.EventHandler(this.BtnEjecutar_Click);
            // 
            // btnPthDst
            // 
            this.btnPthDst.Location = new System.Drawing.Point(528, 115);
            this.btnPthDst.Name = "btnPthDst";
            this.btnPthDst.Size = new System.Drawing.Size(34, 23);
            this.btnPthDst.TabIndex = 5;
            this.btnPthDst.Text = "...";
            this.btnPthDst.UseVisualStyleBackColor = true;
            this.btnPthDst.Click += new System.EventHandler(this.BtnPthDst_Click);
            // 
            // cbbContrib
            // 
            this.cbbContrib.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.cbbContrib.FormattingEnabled = true;
            this.cbbContrib.Location = new System.Drawing.Point(242, 51);
            this.cbbContrib.Name = "cbbContrib";
            this.cbbContrib.Size = new System.Drawing.Size(279, 24);
            this.cbbContrib.TabIndex = 1;
            this.cbbContrib.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CbbContrib_KeyDown);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(606, 253);
            this.Controls.Add(this.cbbContrib);
            this.Controls.Add(this.btnPthDst);
            this.Controls.Add(this.btnEjecutar);
            this.Controls.Add(this.txtPthDst);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "HR Extractor Bases 2.0";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Shown += new System.EventHandler(this.Form1_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtPthDst;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnEjecutar;
        private System.Windows.Forms.Button btnPthDst;
        private System.Windows.Forms.ComboBox cbbContrib;
    }
}
