using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
namespace AltaVo
{
    partial class FrmVideo
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        [DllImport("gdi32.dll ")]
        private static extern bool BitBlt
    (
    nint hdcDest, // 目标设备的句柄

    int nXDest, // 目标对象的左上角的X坐标

    int nYDest, // 目标对象的左上角的Y坐标
    int nWidth, // 目标对象的矩形的宽度
    int nHeight, // 目标对象的矩形的长度
    nint hdcSrc, // 源设备的句柄
    int nXSrc, // 源对象的左上角的X坐标
    int nYSrc, // 源对象的左上角的Y坐标
    int dwRop // 光栅的操作值
    );

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.pictureBoxShow = new System.Windows.Forms.PictureBox();
            this.btnPhoto = new System.Windows.Forms.Button();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.btnStartStop = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxShow)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxShow
            // 
            this.pictureBoxShow.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBoxShow.Location = new System.Drawing.Point(6, 3);
            this.pictureBoxShow.Name = "pictureBoxShow";
            this.pictureBoxShow.Size = new System.Drawing.Size(498, 375);
            this.pictureBoxShow.TabIndex = 0;
            this.pictureBoxShow.TabStop = false;
            // 
            // btnPhoto
            // 
            this.btnPhoto.BackColor = System.Drawing.Color.Transparent;
            this.btnPhoto.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnPhoto.Enabled = false;
            this.btnPhoto.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPhoto.Location = new System.Drawing.Point(394, 382);
            this.btnPhoto.Name = "btnPhoto";
            this.btnPhoto.Size = new System.Drawing.Size(110, 38);
            this.btnPhoto.TabIndex = 1;
            this.btnPhoto.Text = "拍照";
            this.btnPhoto.UseVisualStyleBackColor = false;
            this.btnPhoto.Click += new System.EventHandler(this.btnPhoto_Click);
            // 
            // comboBox1
            // 
            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(6, 384);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(264, 20);
            this.comboBox1.TabIndex = 3;
            // 
            // btnStartStop
            // 
            this.btnStartStop.BackColor = System.Drawing.Color.Transparent;
            this.btnStartStop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnStartStop.Font = new System.Drawing.Font("微软雅黑", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnStartStop.Location = new System.Drawing.Point(280, 382);
            this.btnStartStop.Name = "btnStartStop";
            this.btnStartStop.Size = new System.Drawing.Size(110, 38);
            this.btnStartStop.TabIndex = 4;
            this.btnStartStop.Text = "开始";
            this.btnStartStop.UseVisualStyleBackColor = false;
            this.btnStartStop.Click += new System.EventHandler(this.btnStartStop_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 400;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // FrmVideo
            // 
            this.ClientSize = new System.Drawing.Size(516, 423);
            this.Controls.Add(this.btnStartStop);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.btnPhoto);
            this.Controls.Add(this.pictureBoxShow);
            this.Name = "FrmVideo";
            this.Text = "内窥镜拍照";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmVideo_FormClosing);
            this.Load += new System.EventHandler(this.FrmVideo_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxShow)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private PictureBox pictureBoxShow;

        private ComboBox comboBox1;
        private Button btnStartStop;
        public Button btnPhoto;
        private Timer timer1;

        private Timer timer2;
    }
}
