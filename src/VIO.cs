/*
 * Runs a single-form motion-detection camera app: a background thread repeatedly takes a picture
 * into one of two alternating temp files, compares it with a reference frame using the chosen
 * filter, shows the result, and on motion saves pictures, collects them into e-mails, sends SMS
 * and plays a sound. Settings live in tab pages built in code; Set_settings copies the controls
 * into plain fields that the capture thread reads, while LoadSettings and SaveSettings persist the
 * controls' indexes and values as KEY=value lines. Main's call order matters: the controls must
 * exist before settings are loaded into them, and the viewer and capture thread start last. A
 * hand-drawn dead-zone mask per resolution is stored as a JPEG, and an unregistered copy gets a
 * Register tab and is closed by trial checks inside the capture loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.WindowsMobile.PocketOutlook;

namespace VIO
{
    /// <summary>
    /// The form holds all state. The capture thread and the UI thread both read and write its
    /// fields without locks, so the UI side reaches the loop through plain flags such as
    /// Reset_resolution and flag_quit, and the loop reaches the UI through Invoke.
    /// </summary>
    public class VIO : System.Windows.Forms.Form
    {
        /// <summary>
        /// Called at the top of every capture loop pass, so the device's idle timer keeps being
        /// reset for as long as the loop runs.
        /// </summary>
        [DllImport("coredll.dll")]
        static extern void SystemIdleTimerReset();

        /// <summary>
        /// Used only by the Screen Off soft key, with a null state name, POWER_STATE_USERIDLE as
        /// the state flags and POWER_FORCE as the options.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        private const int POWER_STATE_ON = 0x00010000;
        private const int POWER_STATE_OFF = 0x00020000;
        private const int POWER_STATE_SUSPEND = 0x00200000;
        /// <summary>
        /// Passed as the Options argument of SetSystemPowerState by MENU_main_ok_Click.
        /// </summary>
        private const int POWER_FORCE = 4096;
        private const int POWER_STATE_RESET = 0x00800000;

        private const int POWER_STATE_USERIDLE = 0x01000000;

        private System.ComponentModel.IContainer components;

        //Working directory
        private string AppPath;

        /// <summary>
        /// Relative to AppPath. Holds the two live frame files and, when pictures are not kept, the
        /// per-date folders of pictures waiting to be e-mailed; EMAILSend deletes sent files only
        /// under this folder.
        /// </summary>
        private string DIR_temp = "Temp/";
        /// <summary>
        /// Relative to AppPath. Holds one mask JPEG per resolution, named after the resolution
        /// combo text, for example 640x480.jpg.
        /// </summary>
        private string DIR_DeadZones = "DeadZones/";

        /// <summary>
        /// log_error opens this path exactly as written, without joining it onto AppPath.
        /// </summary>
        private string FILE_log_errors = "/VIO-errors.log";
        /// <summary>
        /// Joined onto AppPath by LoadSettings and SaveSettings.
        /// </summary>
        private string FILE_settings = "/settings.conf";

        //Sound path
        private string sound_file = "rsc/bip.wav";
        /// <summary>
        /// Created in Set_default_values from AppPath plus sound_file and played from the capture
        /// thread whenever motion is found and detection_play_sound is set.
        /// </summary>
        private Sound sound;

        //Var
        private bool flag_quit;
        /// <summary>
        /// Start time of the fixed 2.5-second wait in quit before the capture thread is aborted.
        /// </summary>
        private DateTime wait_before_close;

        //Camera
        private System.Windows.Forms.PictureBox Camera_viewer;
        /// <summary>
        /// Opened by Start_capture_thread at the saved resolution, and closed and reopened by
        /// Capture whenever Reset_resolution is set.
        /// </summary>
        private Camera Camera;
        /// <summary>
        /// The index into this list is the resolution setting throughout: both resolution combo
        /// boxes list it in this order, camera_resolution holds the chosen index, and Capture opens
        /// the camera with the entry at that index.
        /// </summary>
        private List<CameraResolution> Resolutions;

        /// <summary>
        /// Latest decoded frame. The filters take it by ref, the refresh step clones it into
        /// Pic_ref, and Save_pic writes it when motion is found.
        /// </summary>
        private Bitmap Pic_captured;
        /// <summary>
        /// Reference frame each capture is compared with. It stays null until the end of the first
        /// pass that decodes a frame, so no detection runs on that pass.
        /// </summary>
        private Bitmap Pic_ref;
        /// <summary>
        /// Output image the filters fill through ref; Load_picture shows it instead of the raw
        /// frame while detection is enabled.
        /// </summary>
        private Bitmap Pic_viewed;
        /// <summary>
        /// Scratch bitmap: the Edges filter stores its difference image here, and CheckKEY replaces
        /// it with a 1x1 bitmap to call FindTr.
        /// </summary>
        private Bitmap Pic_temp;
        /// <summary>
        /// Mask passed by ref to the filters. Show_DeadZonesPic assigns it only when the dead-zone
        /// combo shows the same resolution index as the camera combo.
        /// </summary>
        private Bitmap Pic_deadzones;
        /// <summary>
        /// Processed frames since the reference was last replaced; compared with
        /// detection_refresh_ref and set back to 0 at each refresh.
        /// </summary>
        private int Pic_ref_cnt;

        /// <summary>
        /// Runs Capture; started once by Start_capture_thread and aborted by quit.
        /// </summary>
        private Thread Capture_thread;
        /// <summary>
        /// Three slots read as Capture_temp_files[1 + Temp_file_toggle]. Because the toggle is only
        /// ever 1 or -1, only slots 0 and 2 are used and the empty middle slot is never read.
        /// </summary>
        private string[] Capture_temp_files;
        /// <summary>
        /// Starts at 1 and is negated after every picture, so it alternates 1, -1, 1 and picks slot
        /// 2, then 0, then 2.
        /// </summary>
        private int Temp_file_toggle;

        /// <summary>
        /// Set on the UI thread by Set_settings when the resolution index changes; Capture reopens
        /// the camera and clears it, and Load_picture returns early while it is set.
        /// </summary>
        private bool Reset_resolution;

        //Menu
        public MainMenu MENU_main;
        private MenuItem MENU_main_menu, MENU_main_camera_rotate, MENU_main_settings, MENU_main_camera_rotate_0, MENU_main_camera_rotate_90, MENU_main_camera_rotate_180, MENU_main_camera_rotate_90_sub, MENU_main_detection, MENU_main_detection_enable, MENU_main_camera, MENU_main_camera_format, MENU_main_camera_format_normal, MENU_main_camera_format_stretch, MENU_main_detection_filter, MENU_main_detection_save_pics, MENU_main_email, MENU_main_email_enable, MENU_main_sms, MENU_main_sms_enable, MENU_main_ok, MENU_main_exit, MENU_main_camera_format_stretchkeepratio, MENU_main_detection_filter_squares, MENU_main_detection_filter_edges, MENU_main_detection_sound, MENU_main_deadzones, MENU_main_deadzones_enable;
        //Menu settings
        private System.Windows.Forms.TabControl MENU;
        private System.Windows.Forms.TabPage MENU_about, MENU_camera, MENU_detection, MENU_dead_zones, MENU_email, MENU_sms;

        //Camera settings
        private System.Windows.Forms.ComboBox MENU_camera_resolution, MENU_camera_format, MENU_camera_rotation;
        /// <summary>
        /// Index into Resolutions copied from MENU_camera_resolution by Set_settings. It is still 0
        /// while Set_menu runs, so the squares-width limit there comes from the first resolution.
        /// </summary>
        private int camera_resolution = 0;
        /// <summary>
        /// One of the three format combo texts; Set_Camera_viewer_format and
        /// Set_Camera_viewer_width_height compare it with those exact strings.
        /// </summary>
        private string camera_format;
        /// <summary>
        /// Degrees parsed from the rotation combo text, so 0, 90, 180 or -90; Load_picture rotates
        /// the shown image unless it is 0.
        /// </summary>
        private int camera_rotation = 0;

        //Detection settings
        private System.Windows.Forms.ComboBox MENU_detection_enable, MENU_detection_save_enable;
        /// <summary>
        /// Copied from the Yes/No combo boxes by Set_settings; detection_enable gates the whole
        /// filter step in Capture.
        /// </summary>
        private bool detection_enable = false, detection_save_enable = false;

        private System.Windows.Forms.TextBox MENU_detection_save_path;
        /// <summary>
        /// Folder prefix for kept pictures. Save_pic appends the date folder straight onto it, so
        /// it needs its trailing separator.
        /// </summary>
        private string detection_save_path;
        /// <summary>
        /// Guard flags for the folder dialog: the first is set while the save-path box is
        /// considered focused, the second while the dialog is open.
        /// </summary>
        private bool MENU_detection_save_path_focused = false, MENU_detection_save_path_showfiledialog_in = false;

        private System.Windows.Forms.ComboBox MENU_detection_save_rotation;
        /// <summary>
        /// Degrees parsed like camera_rotation; any non-zero value makes Save_pic save a rotated
        /// picture.
        /// </summary>
        private int detection_save_rotation = 0;

        private System.Windows.Forms.ComboBox MENU_detection_playsound;
        private bool detection_play_sound = false;

        private System.Windows.Forms.ComboBox MENU_detection_filter;
        /// <summary>
        /// Filter combo text, Squares or Edges. Filter and Actions_onmotiondetected switch on it,
        /// and Show_menu_filter_options updates it as soon as the combo changes.
        /// </summary>
        private string detection_filter;
        private System.Windows.Forms.NumericUpDown MENU_detection_refresh_ref;
        /// <summary>
        /// Processed frames between reference refreshes. With the minimum of 1 the reference is
        /// replaced after every frame, so each frame is compared with the one before it.
        /// </summary>
        private int detection_refresh_ref;


        //Detection filter
        private DateTime Appstarted = new System.DateTime();
        /// <summary>
        /// Seconds after Appstarted before Save_pic, EMAILSet and SMSCheck are allowed to act;
        /// Set_default_values sets it to 30.
        /// </summary>
        private int detection_save_timebeforesaving;
        /// <summary>
        /// Latched to true by Capture once the delay has passed; only Set_default_values sets it
        /// back to false.
        /// </summary>
        private bool detection_save_timereached = false;
        private bool detection_detected = false;
        //Squares
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_squares_width;
        private System.Windows.Forms.Label MENU_detection_filter_squares_width_lbl;
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_squares_minsquares;
        private System.Windows.Forms.Label MENU_detection_filter_squares_minsquares_lbl;
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_squares_sensibility;
        private System.Windows.Forms.Label MENU_detection_filter_squares_sensibility_lbl;
        private int detection_filter_squares_width;
        /// <summary>
        /// Written by Filter_Squares through ref and reset to 0 by Actions_onmotiondetected after
        /// each check, so it holds one frame's count.
        /// </summary>
        private int detection_filter_squares_squaresdetected = 0;
        /// <summary>
        /// Motion is reported when the per-frame square count is at least this value.
        /// </summary>
        private int detection_filter_squares_minsquares;
        private int detection_filter_squares_sensibility;
        //Edges
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_edges_sensibility;
        private System.Windows.Forms.Label MENU_detection_filter_edges_sensibility_lbl;
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_edges_minpixelsgroup;
        private System.Windows.Forms.Label MENU_detection_filter_edges_minpixelsgroup_lbl;
        private System.Windows.Forms.NumericUpDown MENU_detection_filter_edges_minpixelsgroupfiltering;
        private System.Windows.Forms.Label MENU_detection_filter_edges_minpixelsgroupfiltering_lbl;
        private int detection_filter_edges_sensibility;
        private int detection_filter_edges_minpixelsgroup;
        private int detection_filter_edges_minpixelsgroupfiltering;
        /// <summary>
        /// Written by Filter_Edges_zones_in through ref and cleared by Actions_onmotiondetected
        /// after each check.
        /// </summary>
        private bool detection_filter_edges_detected = false;

        //Sms settings
        private System.Windows.Forms.ComboBox MENU_sms_enable;
        private System.Windows.Forms.TextBox MENU_sms_body;
        private System.Windows.Forms.ComboBox MENU_sms_date;
        private System.Windows.Forms.NumericUpDown MENU_sms_minbefore;
        private System.Windows.Forms.ListBox MENU_sms_numbers;
        private System.Windows.Forms.TextBox MENU_sms_numbers_num_to_add;
        private System.Windows.Forms.Button MENU_sms_numbers_add;
        private System.Windows.Forms.Button MENU_sms_numbers_remove;

        //Sms vars
        private EmailMessage EMAIL = new EmailMessage();
        /// <summary>
        /// Replaced by SMSSend with a new message for every recipient.
        /// </summary>
        private SmsMessage SMS = new SmsMessage();

        /// <summary>
        /// Copied from the SMS combo by Set_settings; SMSCheck does nothing while it is false.
        /// </summary>
        private bool sms_enable = false;
        private string sms_body;
        private bool sms_date = false;
        /// <summary>
        /// Minimum number of minutes between two SMS rounds.
        /// </summary>
        private int sms_minbefore;
        /// <summary>
        /// Rebuilt by check_phone_numbers from the list box, without the placeholder entry.
        /// </summary>
        private List<string> sms_numbers;
        /// <summary>
        /// Time of the last SMS round; only rounds that actually send move it.
        /// </summary>
        private DateTime sms_date_send = new System.DateTime();
        /// <summary>
        /// False until the first round, so the first motion after the startup delay sends
        /// immediately instead of waiting sms_minbefore minutes.
        /// </summary>
        private bool sms_date_already_sent = false;

        //Email settings
        private System.Windows.Forms.ComboBox MENU_email_enable;
        private System.Windows.Forms.ComboBox MENU_email_account;
        private System.Windows.Forms.TextBox MENU_email_subject;
        private System.Windows.Forms.ComboBox MENU_email_date;
        private System.Windows.Forms.NumericUpDown MENU_email_maxpics;
        private System.Windows.Forms.ListBox MENU_email_mailto;
        private System.Windows.Forms.TextBox MENU_email_mailto_mail_to_add;
        private System.Windows.Forms.Button MENU_email_mailto_add;
        private System.Windows.Forms.Button MENU_email_mailto_remove;

        //Email vars
        private bool email_enable = false;
        private string email_subject;
        private bool email_date = false;
        /// <summary>
        /// Pictures per message. When the counter has reached it, the next EMAILSet call sends the
        /// message instead of attaching another picture.
        /// </summary>
        private int email_maxpics;
        /// <summary>
        /// Rebuilt by check_mailto from the list box without the placeholder; EMAILCreate reads it
        /// each time a message is started.
        /// </summary>
        private List<string> email_mailto = null;

        /// <summary>
        /// Path of the last picture written by Save_pic; EMAILAddPicture attaches it if the file
        /// exists.
        /// </summary>
        private string Pic_to_attach;
        /// <summary>
        /// Pictures counted into the current message; 0 means EMAILSet creates a new message before
        /// attaching.
        /// </summary>
        private int email_picscounter = 0;

        /// <summary>
        /// Consecutive processed frames without motion, reset to 0 on motion and by EMAILCheck once
        /// it reaches 30.
        /// </summary>
        private int Cnt_no_motion_detected = 0;
        private bool email_thread_working = false;

        //Dead zones
        System.Windows.Forms.ComboBox MENU_dead_zones_enable;
        /// <summary>
        /// Copied from the dead-zone combo by Set_settings and passed to both filters with
        /// Pic_deadzones.
        /// </summary>
        bool deadzones_enabled = false;

        //Dead zones resolution
        System.Windows.Forms.ComboBox MENU_dead_zones_resolution;

        //Dead zones pen
        System.Windows.Forms.NumericUpDown MENU_dead_zones_penwidth;

        //Dead zones eraser
        System.Windows.Forms.CheckBox MENU_dead_zones_eraser;

        //Dead zones save
        System.Windows.Forms.Button MENU_dead_zones_save;


        //Dead zones pic
        System.Windows.Forms.PictureBox MENU_dead_zones_picture;
        System.Windows.Forms.Label MENU_dead_zones_picture_lbl;

        private System.Windows.Forms.Label MENU_sms_numbers_num_to_add_lbl;
        private System.Windows.Forms.Label MENU_email_mailto_mail_to_add_lbl;
        private System.Windows.Forms.Label MENU_detection_filter_options_lbl;

        //Trial EXPIRATION EXPIRATION
        private TabPage MENU_register;
        private Button MENU_register_button;
        private TextBox MENU_register_validationcode;
        /// <summary>
        /// One MD5 provider shared by every crypt call.
        /// </summary>
        MD5CryptoServiceProvider MD = new MD5CryptoServiceProvider();
        /// <summary>
        /// Key from the key file or the Register tab; CheckKEY compares it with the value derived
        /// from the device id, and null never matches.
        /// </summary>
        private string validationcode;
        /// <summary>
        /// Decides whether Set_menu builds the Register tab and whether each capture pass runs the
        /// trial checks.
        /// </summary>
        private bool registred = false;
        /// <summary>
        /// Set in Set_default_values; the five-minute trial check in Capture counts from this time.
        /// </summary>
        private DateTime AppStarted;
        /// <summary>
        /// Fixed value from which every substring offset in the device code and key derivation is
        /// computed, so the same device always yields the same strings.
        /// </summary>
        int idx_sec = 18;
        
        /// <summary>
        /// Any exception while building the form or running Main goes to log_error, which writes it
        /// to the log and then closes the form.
        /// </summary>
        public VIO()
        {
            try
            {
                // Builds only the soft-key menu tree and form properties; the settings tabs are
                // created later by Set_menu.
                InitializeComponent();

                // Runs the ordered startup sequence: defaults, key check, settings UI, loaded
                // settings, dead zones, viewer, and finally the capture thread.
                Main();
            }
            catch (Exception ex)
            {
                log_error(ex);
            }

        }

        /// <summary>
        /// Disposes the designer container only when disposing and only when it was created, then
        /// lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The left soft key (MENU_main_ok) serves as Screen Off and, while settings are open, as
        /// the OK that applies them; the right key opens the Menu tree whose items toggle settings
        /// directly.
        /// </summary>
        private void InitializeComponent()
        {
            this.MENU_main = new System.Windows.Forms.MainMenu();
            this.MENU_main_ok = new System.Windows.Forms.MenuItem();
            this.MENU_main_menu = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_format = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_format_normal = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_format_stretch = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_format_stretchkeepratio = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_rotate = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_rotate_0 = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_rotate_90 = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_rotate_180 = new System.Windows.Forms.MenuItem();
            this.MENU_main_camera_rotate_90_sub = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_enable = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_save_pics = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_sound = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_filter = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_filter_edges = new System.Windows.Forms.MenuItem();
            this.MENU_main_detection_filter_squares = new System.Windows.Forms.MenuItem();
            this.MENU_main_email = new System.Windows.Forms.MenuItem();
            this.MENU_main_email_enable = new System.Windows.Forms.MenuItem();
            this.MENU_main_sms = new System.Windows.Forms.MenuItem();
            this.MENU_main_sms_enable = new System.Windows.Forms.MenuItem();
            this.MENU_main_deadzones = new System.Windows.Forms.MenuItem();
            this.MENU_main_deadzones_enable = new System.Windows.Forms.MenuItem();
            this.MENU_main_settings = new System.Windows.Forms.MenuItem();
            this.MENU_main_exit = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // MENU_main
            // 
            this.MENU_main.MenuItems.Add(this.MENU_main_ok);
            this.MENU_main.MenuItems.Add(this.MENU_main_menu);
            // 
            // MENU_main_ok
            // 
            this.MENU_main_ok.Text = "Screen Off";
            this.MENU_main_ok.Click += new System.EventHandler(this.MENU_main_ok_Click);
            // 
            // MENU_main_menu
            // 
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_camera);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_detection);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_email);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_sms);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_deadzones);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_settings);
            this.MENU_main_menu.MenuItems.Add(this.MENU_main_exit);
            this.MENU_main_menu.Text = "Menu";
            // 
            // MENU_main_camera
            // 
            this.MENU_main_camera.MenuItems.Add(this.MENU_main_camera_format);
            this.MENU_main_camera.MenuItems.Add(this.MENU_main_camera_rotate);
            this.MENU_main_camera.Text = "Camera";
            // 
            // MENU_main_camera_format
            // 
            this.MENU_main_camera_format.MenuItems.Add(this.MENU_main_camera_format_normal);
            this.MENU_main_camera_format.MenuItems.Add(this.MENU_main_camera_format_stretch);
            this.MENU_main_camera_format.MenuItems.Add(this.MENU_main_camera_format_stretchkeepratio);
            this.MENU_main_camera_format.Text = "Format";
            // 
            // MENU_main_camera_format_normal
            // 
            this.MENU_main_camera_format_normal.Text = "Normal";
            this.MENU_main_camera_format_normal.Click += new System.EventHandler(this.MENU_main_camera_format_normal_Click);
            // 
            // MENU_main_camera_format_stretch
            // 
            this.MENU_main_camera_format_stretch.Text = "Stretch";
            this.MENU_main_camera_format_stretch.Click += new System.EventHandler(this.MENU_main_camera_format_stretch_Click);
            // 
            // MENU_main_camera_format_stretchkeepratio
            // 
            this.MENU_main_camera_format_stretchkeepratio.Text = "Stretch (keep ratio)";
            this.MENU_main_camera_format_stretchkeepratio.Click += new System.EventHandler(this.MENU_main_camera_format_stretchkeepratio_Click);
            // 
            // MENU_main_camera_rotate
            // 
            this.MENU_main_camera_rotate.MenuItems.Add(this.MENU_main_camera_rotate_0);
            this.MENU_main_camera_rotate.MenuItems.Add(this.MENU_main_camera_rotate_90);
            this.MENU_main_camera_rotate.MenuItems.Add(this.MENU_main_camera_rotate_180);
            this.MENU_main_camera_rotate.MenuItems.Add(this.MENU_main_camera_rotate_90_sub);
            this.MENU_main_camera_rotate.Text = "Rotate";
            // 
            // MENU_main_camera_rotate_0
            // 
            this.MENU_main_camera_rotate_0.Text = "0°";
            this.MENU_main_camera_rotate_0.Click += new System.EventHandler(this.MENU_main_camera_rotate_0_Click);
            // 
            // MENU_main_camera_rotate_90
            // 
            this.MENU_main_camera_rotate_90.Text = "90°";
            this.MENU_main_camera_rotate_90.Click += new System.EventHandler(this.MENU_main_camera_rotate_90_Click);
            // 
            // MENU_main_camera_rotate_180
            // 
            this.MENU_main_camera_rotate_180.Text = "180°";
            this.MENU_main_camera_rotate_180.Click += new System.EventHandler(this.MENU_main_camera_rotate_180_Click);
            // 
            // MENU_main_camera_rotate_90_sub
            // 
            this.MENU_main_camera_rotate_90_sub.Text = "-90°";
            this.MENU_main_camera_rotate_90_sub.Click += new System.EventHandler(this.MENU_main_camera_rotate_90_sub_Click);
            // 
            // MENU_main_detection
            // 
            this.MENU_main_detection.MenuItems.Add(this.MENU_main_detection_enable);
            this.MENU_main_detection.MenuItems.Add(this.MENU_main_detection_save_pics);
            this.MENU_main_detection.MenuItems.Add(this.MENU_main_detection_sound);
            this.MENU_main_detection.MenuItems.Add(this.MENU_main_detection_filter);
            this.MENU_main_detection.Text = "Detection";
            // 
            // MENU_main_detection_enable
            // 
            this.MENU_main_detection_enable.Text = "Enable";
            this.MENU_main_detection_enable.Click += new System.EventHandler(this.MENU_main_detection_enable_Click);
            // 
            // MENU_main_detection_save_pics
            // 
            this.MENU_main_detection_save_pics.Text = "Save pics";
            this.MENU_main_detection_save_pics.Click += new System.EventHandler(this.MENU_main_detection_save_pics_Click);
            // 
            // MENU_main_detection_sound
            // 
            this.MENU_main_detection_sound.Text = "Sound";
            this.MENU_main_detection_sound.Click += new System.EventHandler(this.MENU_main_detection_sound_Click);
            // 
            // MENU_main_detection_filter
            // 
            this.MENU_main_detection_filter.MenuItems.Add(this.MENU_main_detection_filter_edges);
            this.MENU_main_detection_filter.MenuItems.Add(this.MENU_main_detection_filter_squares);
            this.MENU_main_detection_filter.Text = "Filter";
            // 
            // MENU_main_detection_filter_edges
            // 
            this.MENU_main_detection_filter_edges.Text = "Edges";
            this.MENU_main_detection_filter_edges.Click += new System.EventHandler(this.MENU_main_detection_filter_edges_Click);
            // 
            // MENU_main_detection_filter_squares
            // 
            this.MENU_main_detection_filter_squares.Text = "Squares";
            this.MENU_main_detection_filter_squares.Click += new System.EventHandler(this.MENU_main_detection_filter_squares_Click);
            // 
            // MENU_main_email
            // 
            this.MENU_main_email.MenuItems.Add(this.MENU_main_email_enable);
            this.MENU_main_email.Text = "Email";
            // 
            // MENU_main_email_enable
            // 
            this.MENU_main_email_enable.Text = "Enable";
            this.MENU_main_email_enable.Click += new System.EventHandler(this.MENU_main_email_enable_Click);
            // 
            // MENU_main_sms
            // 
            this.MENU_main_sms.MenuItems.Add(this.MENU_main_sms_enable);
            this.MENU_main_sms.Text = "Sms";
            // 
            // MENU_main_sms_enable
            // 
            this.MENU_main_sms_enable.Text = "Enable";
            this.MENU_main_sms_enable.Click += new System.EventHandler(this.MENU_main_sms_enable_Click);
            // 
            // MENU_main_deadzones
            // 
            this.MENU_main_deadzones.MenuItems.Add(this.MENU_main_deadzones_enable);
            this.MENU_main_deadzones.Text = "Dead zones";
            // 
            // MENU_main_deadzones_enable
            // 
            this.MENU_main_deadzones_enable.Text = "Enable";
            this.MENU_main_deadzones_enable.Click += new System.EventHandler(this.MENU_main_deadzones_enable_Click);
            // 
            // MENU_main_settings
            // 
            this.MENU_main_settings.Text = "Settings";
            this.MENU_main_settings.Click += new System.EventHandler(this.MENU_main_settings_Click);
            // 
            // MENU_main_exit
            // 
            this.MENU_main_exit.Text = "Exit";
            this.MENU_main_exit.Click += new System.EventHandler(this.MENU_main_exit_Click);
            // 
            // VIO
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.KeyPreview = true;
            this.Menu = this.MENU_main;
            this.Name = "VIO";
            this.Text = "VIO";
            this.Closed += new System.EventHandler(this.VIO_Closed);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VIO_KeyDown);
            this.ResumeLayout(false);
        }

        // This is where you initialize most of your variables.  I find it much easier to do it
        // all here instead of trying to figure out which Forms- or VB.NET-generated functions they're located in.
        private void Main()
        {
            // Must come first: it sets AppPath, the camera and the Resolutions list that Set_menu
            // and every later step read.
            Set_default_values();

            // The key is read and checked before Set_menu so registred decides whether the
            // Register tab is built. MENU_register is still null here, so CheckKEY skips its tab
            // removal.
            FindKey();
            CheckKEY();

            // Controls must exist before LoadSettings writes saved values into them.
            Set_menu();

            // LoadSettings fills the controls, Set_settings then copies them into the fields the
            // capture thread reads, and Set_Menu_main_checked mirrors them into the soft-key check
            // marks.
            LoadSettings();
            Set_settings();
            Set_Menu_main_checked();

            // The picture box and its events are created only after LoadSettings has set the
            // dead-zone resolution to the camera's, so Show_DeadZonesPic loads the mask that
            // becomes Pic_deadzones.
            Set_DeadZonesPic();
            Show_DeadZonesPic();

            // Rebuilds sms_numbers and email_mailto from the list boxes that LoadSettings has just
            // filled.
            check_phone_numbers();

            check_mailto();
            // Shows the option controls for the loaded filter and refreshes detection_filter.
            Show_menu_filter_options();

            // The viewer is created after the settings are known so its size, position and mode
            // match the loaded format and rotation; the capture thread starts last because it uses
            // everything above.
            Set_Camera_viewer();
            Start_capture_thread();
        }

        // Default settings.
        private void Set_default_values()
        {
            // Cleared so the capture loop runs; quit sets it to stop the loop.
            this.flag_quit = false;

            // The folder of the running assembly, with a trailing separator. All relative
            // resource, temp, key and mask paths are joined onto it.
            this.AppPath = (System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)) + "/";
            // Start time for the five-minute trial check in Capture.
            this.AppStarted = DateTime.Now;

            // Built from AppPath, so AppPath must be set first.
            this.sound = new Sound(this.AppPath + this.sound_file);

            this.Camera = new Camera();

            // Queried once; the combo boxes, squares-width limit and camera calls all index this
            // list.
            this.Resolutions = Camera.GetAvailableResolutions();


            // No camera reopen is pending at start; Start_capture_thread opens the camera
            // directly.
            this.Reset_resolution = false;


            this.detection_detected = false;
            this.MENU_detection_save_path_focused = false;
            this.MENU_detection_save_path_showfiledialog_in = false;

            this.detection_filter_squares_squaresdetected = 0;

            this.Appstarted = System.DateTime.Now;
            this.detection_save_timereached = false;
            // Grace period in seconds before pictures are saved, mailed or texted; motion found
            // earlier is still shown and can still play the sound.
            this.detection_save_timebeforesaving = 30;



            // Both lists start empty and are rebuilt from the list boxes by check_phone_numbers
            // and check_mailto.
            this.sms_numbers = new List<string>();
            this.email_mailto = new List<string>();
            this.email_picscounter = 0;




        }

        //Create the menu for settings. I couldn't use the designer, everything is hard coded...!
        private void Set_menu()
        {
            // Every control is placed 5 pixels from the left and made this.Width minus 65 pixels
            // wide; with a 240-pixel form, 240 - (5 + 60) = 175.
            int width_margin = 5;
            int width_right = 0 + 60;

            // Top of the first label on every page.
            int master_off = 20;
            // Distance from a control's top to the next label's top; most steps add 10 more, which
            // leaves room for the taller text and numeric boxes.
            int space_between_items = 40;
            // Distance from a label's top to the control it describes.
            int space_after_lbl = 30;

            #region Menu_pages

            /* ________________________________________________*/
            //Create menu
            this.MENU = new System.Windows.Forms.TabControl();
            //size
            this.MENU.Width = this.Width;
            // The tab control fills the form and stays hidden until Settings is chosen from the
            // menu.
            this.MENU.Height = this.ClientSize.Height;
            //UI base
            this.MENU.Visible = false;
            /* ________________________________________________*/


            /* ________________________________________________*/
            //Create page
            this.MENU_about = new System.Windows.Forms.TabPage();
            //UI
            this.MENU_about.Text = "About";
            // Pages are taller than the screen, so each one scrolls.
            this.MENU_about.AutoScroll = true;
            //Add item to menu
            this.MENU.TabPages.Add(this.MENU_about);
            /* ________________________________________________*/

            this.MENU_camera = new System.Windows.Forms.TabPage();
            this.MENU_camera.Text = "Camera";
            this.MENU_camera.AutoScroll = true;
            this.MENU.TabPages.Add(this.MENU_camera);

            this.MENU_detection = new System.Windows.Forms.TabPage();
            this.MENU_detection.Text = "Detection";
            this.MENU_detection.AutoScroll = true;
            this.MENU.TabPages.Add(this.MENU_detection);

            this.MENU_dead_zones = new System.Windows.Forms.TabPage();
            this.MENU_dead_zones.Text = "Dead zones";
            this.MENU_dead_zones.AutoScroll = true;
            this.MENU.TabPages.Add(this.MENU_dead_zones);

            this.MENU_email = new System.Windows.Forms.TabPage();
            this.MENU_email.Text = "Email";
            this.MENU_email.AutoScroll = true;
            this.MENU.TabPages.Add(this.MENU_email);

            this.MENU_sms = new System.Windows.Forms.TabPage();
            this.MENU_sms.Text = "Sms";
            this.MENU_sms.AutoScroll = true;
            this.MENU.TabPages.Add(this.MENU_sms);
            #endregion

            #region About
            /* ________________________________________________*/
            //Create picture of the logo
            System.Windows.Forms.PictureBox MENU_about_logo = new System.Windows.Forms.PictureBox();
            //Wide as the form
            MENU_about_logo.Width = (this.Width - (width_margin + width_right));
            // Height follows the logo's proportions: with a 175-pixel width, 175 * 19 / 48 = 69 in
            // integer division.
            MENU_about_logo.Height = ((this.Width - (width_margin + width_right)) * 19) / 48;
            MENU_about_logo.Location = new Point(0, 4);
            MENU_about_logo.SizeMode = PictureBoxSizeMode.StretchImage;
            // Loaded from the rsc folder beside the program; if the file cannot be loaded the
            // exception reaches the constructor, which logs it and closes the form.
            MENU_about_logo.Image = new Bitmap(this.AppPath + "rsc/vio_logo_about.jpg");
            //Add item to page
            this.MENU_about.Controls.Add(MENU_about_logo);
            /* ________________________________________________*/
            /* ________________________________________________*/
            //Create Label "Website"
            Label LBL_about_website = new System.Windows.Forms.Label();
            //UI
            LBL_about_website.Text = "http://www.camera-app.example";
            // Label height is the font size in points plus 20 pixels; the same formula is used for
            // every label below.
            LBL_about_website.Height = (int)LBL_about_website.Font.Size + 20;
            LBL_about_website.Width = (this.Width - (width_margin + width_right));
            LBL_about_website.TextAlign = ContentAlignment.TopCenter;
            LBL_about_website.Location = new Point(width_margin, MENU_about_logo.Location.Y + MENU_about_logo.Height + 10);
            //Add item to page
            this.MENU_about.Controls.Add(LBL_about_website);
            /* ________________________________________________*/
            /* ________________________________________________*/
            //Create Label "Author"
            Label LBL_about_dev = new System.Windows.Forms.Label();
            //UI
            LBL_about_dev.Text = "Author";
            LBL_about_dev.ForeColor = Color.Gray;
            LBL_about_dev.Height = (int)LBL_about_dev.Font.Size + 20;
            LBL_about_dev.Width = (this.Width - (width_margin + width_right));
            LBL_about_dev.TextAlign = ContentAlignment.TopCenter;
            // Two label spacings below the previous label, leaving a visible gap before the author
            // lines.
            LBL_about_dev.Location = new Point(width_margin, LBL_about_website.Location.Y + space_after_lbl * 2);
            //Add item to page
            this.MENU_about.Controls.Add(LBL_about_dev);
            /* ________________________________________________*/
            /* ________________________________________________*/
            //Create Label "Email"
            Label LBL_about_email = new System.Windows.Forms.Label();
            //UI
            LBL_about_email.Text = "contact@developer.example";
            LBL_about_email.Height = (int)LBL_about_email.Font.Size + 20;
            LBL_about_email.Width = (this.Width - (width_margin + width_right));
            LBL_about_email.TextAlign = ContentAlignment.TopCenter;
            LBL_about_email.Location = new Point(width_margin, LBL_about_dev.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_about.Controls.Add(LBL_about_email);
            /* ________________________________________________*/
            #endregion

            #region Camera
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_camera_resolution = new System.Windows.Forms.Label();
            lbl_menu_camera_resolution.Text = "Resolution (need restart)";
            lbl_menu_camera_resolution.Height = (int)lbl_menu_camera_resolution.Font.Size + 20;
            lbl_menu_camera_resolution.Width = (this.Width - (width_margin + width_right));
            lbl_menu_camera_resolution.Location = new Point(width_margin, master_off);
            //Add item to page
            this.MENU_camera.Controls.Add(lbl_menu_camera_resolution);

            this.MENU_camera_resolution = new System.Windows.Forms.ComboBox();
            for (int cnt_resolutions = 0; cnt_resolutions < this.Resolutions.Count; cnt_resolutions++)
            {
                // One entry per Resolutions element in the same order, so SelectedIndex doubles as
                // the index into Resolutions. Entries read width x height from absolute values,
                // for example 640x480.
                this.MENU_camera_resolution.Items.Add(Math.Abs(this.Resolutions[cnt_resolutions].Width).ToString() + "x" + Math.Abs(this.Resolutions[cnt_resolutions].Height).ToString());
            }
            // Starts on the first resolution until LoadSettings sets the saved index.
            this.MENU_camera_resolution.SelectedIndex = 0;
            this.MENU_camera_resolution.Width = (this.Width - (width_margin + width_right));
            this.MENU_camera_resolution.Location = new Point(width_margin, lbl_menu_camera_resolution.Location.Y + space_after_lbl);
            this.MENU_camera.Controls.Add(this.MENU_camera_resolution);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_camera_format = new System.Windows.Forms.Label();
            lbl_menu_camera_format.Text = "Format";
            lbl_menu_camera_format.Height = (int)lbl_menu_camera_format.Font.Size + 20;
            lbl_menu_camera_format.Width = (this.Width - (width_margin + width_right));
            lbl_menu_camera_format.Location = new Point(width_margin, this.MENU_camera_resolution.Location.Y + space_between_items);
            //Add item to page
            this.MENU_camera.Controls.Add(lbl_menu_camera_format);

            this.MENU_camera_format = new System.Windows.Forms.ComboBox();
            // These three texts must match the strings Set_Camera_viewer_format and
            // Set_Camera_viewer_width_height switch on; the soft-key format items select them by
            // index 0, 1 and 2.
            this.MENU_camera_format.Items.Add("Normal");
            this.MENU_camera_format.Items.Add("Stretch");
            this.MENU_camera_format.Items.Add("Stretch (keep ratio)");
            this.MENU_camera_format.SelectedIndex = 0;
            this.MENU_camera_format.Width = (this.Width - (width_margin + width_right));
            this.MENU_camera_format.Location = new Point(width_margin, lbl_menu_camera_format.Location.Y + space_after_lbl);
            this.MENU_camera.Controls.Add(this.MENU_camera_format);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_camera_rotation = new System.Windows.Forms.Label();
            lbl_menu_camera_rotation.Text = "Rotation";
            lbl_menu_camera_rotation.Height = (int)lbl_menu_camera_rotation.Font.Size + 20;
            lbl_menu_camera_rotation.Width = (this.Width - (width_margin + width_right));
            lbl_menu_camera_rotation.Location = new Point(width_margin, this.MENU_camera_format.Location.Y + space_between_items);
            //Add item to page
            this.MENU_camera.Controls.Add(lbl_menu_camera_rotation);

            this.MENU_camera_rotation = new System.Windows.Forms.ComboBox();
            // Each text is a signed number followed by one degree sign. Set_settings drops the
            // last character and parses the rest: "+90°" becomes "+90" and 90, "-90°" becomes -90.
            this.MENU_camera_rotation.Items.Add("0°");
            this.MENU_camera_rotation.Items.Add("+90°");
            this.MENU_camera_rotation.Items.Add("180°");
            this.MENU_camera_rotation.Items.Add("-90°");
            this.MENU_camera_rotation.SelectedIndex = 0;
            this.MENU_camera_rotation.Width = (this.Width - (width_margin + width_right));
            this.MENU_camera_rotation.Location = new Point(width_margin, lbl_menu_camera_rotation.Location.Y + space_after_lbl);
            this.MENU_camera.Controls.Add(this.MENU_camera_rotation);
            /* ________________________________________________*/
            #endregion

            #region Detection
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_enable = new System.Windows.Forms.Label();
            lbl_menu_detection_enable.Text = "Detection enabled";
            lbl_menu_detection_enable.Height = (int)lbl_menu_detection_enable.Font.Size + 20;
            lbl_menu_detection_enable.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_enable.Location = new Point(width_margin, master_off);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_enable);

            this.MENU_detection_enable = new System.Windows.Forms.ComboBox();
            // In every Yes/No combo Yes is index 0 and No index 1; Set_Menu_main_checked and the
            // soft-key toggles treat index 0 as enabled.
            this.MENU_detection_enable.Items.Add("Yes");
            this.MENU_detection_enable.Items.Add("No");
            this.MENU_detection_enable.SelectedIndex = 0;
            this.MENU_detection_enable.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_enable.Location = new Point(width_margin, lbl_menu_detection_enable.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_enable);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_save_enable = new System.Windows.Forms.Label();
            lbl_menu_detection_save_enable.Text = "Save pics enabled";
            lbl_menu_detection_save_enable.Height = (int)lbl_menu_detection_save_enable.Font.Size + 20;
            lbl_menu_detection_save_enable.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_save_enable.Location = new Point(width_margin, this.MENU_detection_enable.Location.Y + space_between_items);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_save_enable);

            this.MENU_detection_save_enable = new System.Windows.Forms.ComboBox();
            this.MENU_detection_save_enable.Items.Add("Yes");
            this.MENU_detection_save_enable.Items.Add("No");
            // Pictures are not kept by default; they are then written to the temp folder only for
            // e-mail.
            this.MENU_detection_save_enable.SelectedIndex = 1;
            this.MENU_detection_save_enable.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_save_enable.Location = new Point(width_margin, lbl_menu_detection_save_enable.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_save_enable);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_save_path = new System.Windows.Forms.Label();
            lbl_menu_detection_save_path.Text = "Save pics path";
            lbl_menu_detection_save_path.Height = (int)lbl_menu_detection_save_path.Font.Size + 20;
            lbl_menu_detection_save_path.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_save_path.Location = new Point(width_margin, this.MENU_detection_save_enable.Location.Y + space_between_items);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_save_path);

            //Create Textbox
            this.MENU_detection_save_path = new System.Windows.Forms.TextBox();
            // Default save path; it ends with a separator because Save_pic appends the date folder
            // directly.
            this.MENU_detection_save_path.Text = "/VIO/";
            this.MENU_detection_save_path.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_save_path.Location = new Point(width_margin, lbl_menu_detection_save_path.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_save_path);
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_save_rotation = new System.Windows.Forms.Label();
            lbl_menu_detection_save_rotation.Text = "Save pics rotation";
            lbl_menu_detection_save_rotation.Height = (int)lbl_menu_detection_save_rotation.Font.Size + 20;
            lbl_menu_detection_save_rotation.Width = (this.Width - (width_margin + width_right));
            // The extra 10 pixels clear the taller text box above; the same allowance follows the
            // other text and numeric boxes.
            lbl_menu_detection_save_rotation.Location = new Point(width_margin, this.MENU_detection_save_path.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_save_rotation);

            this.MENU_detection_save_rotation = new System.Windows.Forms.ComboBox();
            this.MENU_detection_save_rotation.Items.Add("0°");
            this.MENU_detection_save_rotation.Items.Add("+90°");
            this.MENU_detection_save_rotation.Items.Add("180°");
            this.MENU_detection_save_rotation.Items.Add("-90°");
            // Saved pictures default to +90° rotation.
            this.MENU_detection_save_rotation.SelectedIndex = 1;
            this.MENU_detection_save_rotation.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_save_rotation.Location = new Point(width_margin, lbl_menu_detection_save_rotation.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_save_rotation);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_playsound = new System.Windows.Forms.Label();
            lbl_menu_detection_playsound.Text = "Play Sound";
            lbl_menu_detection_playsound.Height = (int)lbl_menu_detection_playsound.Font.Size + 20;
            lbl_menu_detection_playsound.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_playsound.Location = new Point(width_margin, this.MENU_detection_save_rotation.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_playsound);

            this.MENU_detection_playsound = new System.Windows.Forms.ComboBox();
            this.MENU_detection_playsound.Items.Add("Yes");
            this.MENU_detection_playsound.Items.Add("No");
            this.MENU_detection_playsound.SelectedIndex = 0;
            this.MENU_detection_playsound.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_playsound.Location = new Point(width_margin, lbl_menu_detection_playsound.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_playsound);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_refresh_ref = new System.Windows.Forms.Label();
            lbl_menu_detection_refresh_ref.Text = "Refresh ref pic all x pics";
            lbl_menu_detection_refresh_ref.Height = (int)lbl_menu_detection_refresh_ref.Font.Size + 20;
            lbl_menu_detection_refresh_ref.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_refresh_ref.Location = new Point(width_margin, this.MENU_detection_playsound.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_refresh_ref);

            this.MENU_detection_refresh_ref = new System.Windows.Forms.NumericUpDown();
            // The refresh interval is at least 1 frame, so the reference is refreshed on the first
            // processed frame at the latest.
            this.MENU_detection_refresh_ref.Minimum = 1;
            this.MENU_detection_refresh_ref.Maximum = 10000000;
            this.MENU_detection_refresh_ref.Increment = 1;
            this.MENU_detection_refresh_ref.Value = 1;
            this.MENU_detection_refresh_ref.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_refresh_ref.Height = (int)lbl_menu_detection_refresh_ref.Font.Size + 30;
            this.MENU_detection_refresh_ref.Location = new Point(width_margin, lbl_menu_detection_refresh_ref.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_refresh_ref);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_detection_filter = new System.Windows.Forms.Label();
            lbl_menu_detection_filter.Text = "Filter";
            lbl_menu_detection_filter.Height = (int)lbl_menu_detection_filter.Font.Size + 20;
            lbl_menu_detection_filter.Width = (this.Width - (width_margin + width_right));
            lbl_menu_detection_filter.Location = new Point(width_margin, this.MENU_detection_refresh_ref.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(lbl_menu_detection_filter);

            this.MENU_detection_filter = new System.Windows.Forms.ComboBox();
            this.MENU_detection_filter.Items.Add("Squares");
            this.MENU_detection_filter.Items.Add("Edges");
            // Edges is the default filter; Squares is index 0 and Edges index 1, which
            // Set_Menu_main_checked and the filter soft keys rely on.
            this.MENU_detection_filter.SelectedIndex = 1;
            // The handler is attached after the default index is set, so that assignment does not
            // call it; later changes refresh the option controls and detection_filter.
            this.MENU_detection_filter.SelectedValueChanged += new System.EventHandler(this.Event_menu_detection_filter_cmbvaluechanged);
            this.MENU_detection_filter.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter.Location = new Point(width_margin, lbl_menu_detection_filter.Location.Y + space_after_lbl);
            this.MENU_detection.Controls.Add(this.MENU_detection_filter);

            #region filters_parameters

            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_options_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_options_lbl.Text = "-Filter options-";
            this.MENU_detection_filter_options_lbl.Height = (int)this.MENU_detection_filter_options_lbl.Font.Size + 20;
            this.MENU_detection_filter_options_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_options_lbl.Location = new Point(width_margin, this.MENU_detection_filter.Location.Y + space_between_items + 10);
            // Hidden until Show_menu_filter_options shows it together with the options of the
            // chosen filter.
            this.MENU_detection_filter_options_lbl.Visible = false;
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_options_lbl);


            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_squares_width_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_squares_width_lbl.Text = "Square width";
            this.MENU_detection_filter_squares_width_lbl.Height = (int)this.MENU_detection_filter_squares_width_lbl.Font.Size + 20;
            this.MENU_detection_filter_squares_width_lbl.Width = (this.Width - (width_margin + width_right));
            // The squares options and the edges options are placed at the same positions under the
            // options label; only one set is visible at a time.
            this.MENU_detection_filter_squares_width_lbl.Location = new Point(width_margin, this.MENU_detection_filter_options_lbl.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_width_lbl);
            this.MENU_detection_filter_squares_width_lbl.Visible = false;


            this.MENU_detection_filter_squares_width = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_squares_width.Minimum = 1;
            // Half the width of the resolution at camera_resolution, which is still 0 here, so the
            // first resolution sets the limit: 640 wide allows squares up to 320.
            this.MENU_detection_filter_squares_width.Maximum = Math.Abs(this.Resolutions[camera_resolution].Width) / 2;
            this.MENU_detection_filter_squares_width.Increment = 1;
            this.MENU_detection_filter_squares_width.Value = 30;
            this.MENU_detection_filter_squares_width.Width = (this.Width - (width_margin + width_right));
            // Numeric boxes are the font size plus 30 pixels tall, 10 more than labels.
            this.MENU_detection_filter_squares_width.Height = (int)this.MENU_detection_filter_squares_width_lbl.Font.Size + 30;
            this.MENU_detection_filter_squares_width.Location = new Point(width_margin, this.MENU_detection_filter_squares_width_lbl.Location.Y + space_after_lbl);
            this.MENU_detection_filter_squares_width.Visible = false;
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_width);

            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_squares_minsquares_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_squares_minsquares_lbl.Text = "Min squares trigger";
            this.MENU_detection_filter_squares_minsquares_lbl.Height = (int)this.MENU_detection_filter_squares_minsquares_lbl.Font.Size + 20;
            this.MENU_detection_filter_squares_minsquares_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_squares_minsquares_lbl.Location = new Point(width_margin, this.MENU_detection_filter_squares_width.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_minsquares_lbl);
            this.MENU_detection_filter_squares_minsquares_lbl.Visible = false;


            this.MENU_detection_filter_squares_minsquares = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_squares_minsquares.Minimum = 1;
            // Square trigger count from 1 to 100, default 5.
            this.MENU_detection_filter_squares_minsquares.Maximum = 100;
            this.MENU_detection_filter_squares_minsquares.Increment = 1;
            this.MENU_detection_filter_squares_minsquares.Value = 5;
            this.MENU_detection_filter_squares_minsquares.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_squares_minsquares.Height = (int)this.MENU_detection_filter_squares_minsquares_lbl.Font.Size + 30;
            this.MENU_detection_filter_squares_minsquares.Location = new Point(width_margin, this.MENU_detection_filter_squares_minsquares_lbl.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_minsquares);
            this.MENU_detection_filter_squares_minsquares.Visible = false;

            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_squares_sensibility_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_squares_sensibility_lbl.Text = "Sensibility";
            this.MENU_detection_filter_squares_sensibility_lbl.Height = (int)this.MENU_detection_filter_squares_sensibility_lbl.Font.Size + 20;
            this.MENU_detection_filter_squares_sensibility_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_squares_sensibility_lbl.Location = new Point(width_margin, this.MENU_detection_filter_squares_minsquares.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_sensibility_lbl);
            this.MENU_detection_filter_squares_sensibility_lbl.Visible = false;


            this.MENU_detection_filter_squares_sensibility = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_squares_sensibility.Minimum = 1;
            // Squares sensitivity from 1 to 100, default 20, passed to Filter_Squares.
            this.MENU_detection_filter_squares_sensibility.Maximum = 100;
            this.MENU_detection_filter_squares_sensibility.Increment = 1;
            this.MENU_detection_filter_squares_sensibility.Value = 20;
            this.MENU_detection_filter_squares_sensibility.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_squares_sensibility.Height = (int)this.MENU_detection_filter_squares_sensibility_lbl.Font.Size + 30;
            this.MENU_detection_filter_squares_sensibility.Location = new Point(width_margin, this.MENU_detection_filter_squares_sensibility_lbl.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_squares_sensibility);
            this.MENU_detection_filter_squares_sensibility.Visible = false;


            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_edges_sensibility_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_edges_sensibility_lbl.Text = "Edges sensibility";
            this.MENU_detection_filter_edges_sensibility_lbl.Height = (int)this.MENU_detection_filter_edges_sensibility_lbl.Font.Size + 20;
            this.MENU_detection_filter_edges_sensibility_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_sensibility_lbl.Location = new Point(width_margin, this.MENU_detection_filter_options_lbl.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_sensibility_lbl);
            this.MENU_detection_filter_edges_sensibility_lbl.Visible = false;


            this.MENU_detection_filter_edges_sensibility = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_edges_sensibility.Minimum = 1;
            // Edges sensitivity from 1 to 100, default 25, passed to Filter_Difference.
            this.MENU_detection_filter_edges_sensibility.Maximum = 100;
            this.MENU_detection_filter_edges_sensibility.Increment = 1;
            this.MENU_detection_filter_edges_sensibility.Value = 25;
            this.MENU_detection_filter_edges_sensibility.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_sensibility.Height = (int)this.MENU_detection_filter_edges_sensibility_lbl.Font.Size + 30;
            this.MENU_detection_filter_edges_sensibility.Location = new Point(width_margin, this.MENU_detection_filter_edges_sensibility_lbl.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_sensibility);
            this.MENU_detection_filter_edges_sensibility.Visible = false;


            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_edges_minpixelsgroup_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Text = "Min pixels group trigger";
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Height = (int)this.MENU_detection_filter_edges_minpixelsgroup_lbl.Font.Size + 20;
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Location = new Point(width_margin, this.MENU_detection_filter_edges_sensibility.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_minpixelsgroup_lbl);
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Visible = false;


            this.MENU_detection_filter_edges_minpixelsgroup = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_edges_minpixelsgroup.Minimum = 1;
            // Group trigger from 1 to 400 pixels, default 5; stored in
            // detection_filter_edges_minpixelsgroup.
            this.MENU_detection_filter_edges_minpixelsgroup.Maximum = 400;
            this.MENU_detection_filter_edges_minpixelsgroup.Increment = 1;
            this.MENU_detection_filter_edges_minpixelsgroup.Value = 5;
            this.MENU_detection_filter_edges_minpixelsgroup.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_minpixelsgroup.Height = (int)this.MENU_detection_filter_edges_minpixelsgroup_lbl.Font.Size + 30;
            this.MENU_detection_filter_edges_minpixelsgroup.Location = new Point(width_margin, this.MENU_detection_filter_edges_minpixelsgroup_lbl.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_minpixelsgroup);
            this.MENU_detection_filter_edges_minpixelsgroup.Visible = false;

            /* ________________________________________________*/
            //Create Label
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl = new System.Windows.Forms.Label();
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Text = "Min pixels group filtering";
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Height = (int)this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Font.Size + 20;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Location = new Point(width_margin, this.MENU_detection_filter_edges_minpixelsgroup.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl);
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Visible = false;


            this.MENU_detection_filter_edges_minpixelsgroupfiltering = new System.Windows.Forms.NumericUpDown();
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Minimum = 1;
            // Group filtering from 1 to 10000 pixels, default 50; this value is passed to
            // Filter_Edges_zones_in.
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Maximum = 10000;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Increment = 1;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Value = 50;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Width = (this.Width - (width_margin + width_right));
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Height = (int)this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Font.Size + 30;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Location = new Point(width_margin, this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_detection.Controls.Add(this.MENU_detection_filter_edges_minpixelsgroupfiltering);
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Visible = false;
            #endregion



            /* ________________________________________________*/
            #endregion

            #region Sms
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_sms_enable = new System.Windows.Forms.Label();
            lbl_menu_sms_enable.Text = "SMS enabled";
            lbl_menu_sms_enable.Height = (int)lbl_menu_sms_enable.Font.Size + 20;
            lbl_menu_sms_enable.Width = (this.Width - (width_margin + width_right));
            lbl_menu_sms_enable.Location = new Point(width_margin, master_off);
            //Add item to page
            this.MENU_sms.Controls.Add(lbl_menu_sms_enable);

            this.MENU_sms_enable = new System.Windows.Forms.ComboBox();
            this.MENU_sms_enable.Items.Add("Yes");
            this.MENU_sms_enable.Items.Add("No");
            // SMS alerts are off by default.
            this.MENU_sms_enable.SelectedIndex = 1;
            this.MENU_sms_enable.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_enable.Location = new Point(width_margin, lbl_menu_sms_enable.Location.Y + space_after_lbl);
            this.MENU_sms.Controls.Add(this.MENU_sms_enable);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_sms_enable_body = new System.Windows.Forms.Label();
            lbl_menu_sms_enable_body.Text = "Body";
            lbl_menu_sms_enable_body.Height = (int)lbl_menu_sms_enable_body.Font.Size + 20;
            lbl_menu_sms_enable_body.Width = (this.Width - (width_margin + width_right));
            lbl_menu_sms_enable_body.Location = new Point(width_margin, this.MENU_sms_enable.Location.Y + space_between_items);
            //Add item to page
            this.MENU_sms.Controls.Add(lbl_menu_sms_enable_body);

            this.MENU_sms_body = new System.Windows.Forms.TextBox();
            // Default text sent in every SMS.
            this.MENU_sms_body.Text = "Motion Alert";
            this.MENU_sms_body.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_body.Location = new Point(width_margin, lbl_menu_sms_enable_body.Location.Y + space_after_lbl);
            this.MENU_sms.Controls.Add(this.MENU_sms_body);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_sms_enable_body_addate = new System.Windows.Forms.Label();
            lbl_menu_sms_enable_body_addate.Text = "Body - Add date";
            lbl_menu_sms_enable_body_addate.Height = (int)lbl_menu_sms_enable_body_addate.Font.Size + 20;
            lbl_menu_sms_enable_body_addate.Width = (this.Width - (width_margin + width_right));
            lbl_menu_sms_enable_body_addate.Location = new Point(width_margin, this.MENU_sms_body.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_sms.Controls.Add(lbl_menu_sms_enable_body_addate);

            this.MENU_sms_date = new System.Windows.Forms.ComboBox();
            this.MENU_sms_date.Items.Add("Yes");
            this.MENU_sms_date.Items.Add("No");
            this.MENU_sms_date.SelectedIndex = 0;
            this.MENU_sms_date.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_date.Location = new Point(width_margin, lbl_menu_sms_enable_body_addate.Location.Y + space_after_lbl);
            this.MENU_sms.Controls.Add(this.MENU_sms_date);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_sms_enable_body_minbefore = new System.Windows.Forms.Label();
            lbl_menu_sms_enable_body_minbefore.Text = "Min minutes before next one";
            lbl_menu_sms_enable_body_minbefore.Height = (int)lbl_menu_sms_enable_body_minbefore.Font.Size + 20;
            lbl_menu_sms_enable_body_minbefore.Width = (this.Width - (width_margin + width_right));
            lbl_menu_sms_enable_body_minbefore.Location = new Point(width_margin, this.MENU_sms_date.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_sms.Controls.Add(lbl_menu_sms_enable_body_minbefore);

            this.MENU_sms_minbefore = new System.Windows.Forms.NumericUpDown();
            this.MENU_sms_minbefore.Minimum = 1;
            this.MENU_sms_minbefore.Maximum = 100000;
            this.MENU_sms_minbefore.Increment = 1;
            // Minutes between SMS rounds, 1 to 100000, default 10.
            this.MENU_sms_minbefore.Value = 10;
            this.MENU_sms_minbefore.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_minbefore.Height = (int)lbl_menu_sms_enable_body_minbefore.Font.Size + 30;
            this.MENU_sms_minbefore.Location = new Point(width_margin, lbl_menu_sms_enable_body_minbefore.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_sms.Controls.Add(this.MENU_sms_minbefore);

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_sms_numbers = new System.Windows.Forms.Label();
            lbl_menu_sms_numbers.Text = "Phone numbers";
            lbl_menu_sms_numbers.Height = (int)lbl_menu_sms_numbers.Font.Size + 20;
            lbl_menu_sms_numbers.Width = (this.Width - (width_margin + width_right));
            lbl_menu_sms_numbers.Location = new Point(width_margin, this.MENU_sms_minbefore.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_sms.Controls.Add(lbl_menu_sms_numbers);

            this.MENU_sms_numbers = new System.Windows.Forms.ListBox();
            // Switches between the add controls and the Remove button depending on whether the
            // placeholder or a number is selected.
            this.MENU_sms_numbers.SelectedIndexChanged += new System.EventHandler(this.Event_menu_sms_numbers_idx_changed);
            // Item 0 is a placeholder that stays first; selecting it shows the add controls, and
            // every reader of this list starts at index 1.
            this.MENU_sms_numbers.Items.Add("(new number)");
            this.MENU_sms_numbers.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_numbers.Location = new Point(width_margin, lbl_menu_sms_numbers.Location.Y + space_after_lbl);
            this.MENU_sms.Controls.Add(this.MENU_sms_numbers);


            /* ________________________________________________*/
            //Create Label
            this.MENU_sms_numbers_num_to_add_lbl = new System.Windows.Forms.Label();
            this.MENU_sms_numbers_num_to_add_lbl.Text = "New number";
            this.MENU_sms_numbers_num_to_add_lbl.Height = (int)this.MENU_sms_numbers_num_to_add_lbl.Font.Size + 20;
            this.MENU_sms_numbers_num_to_add_lbl.Width = (this.Width - (width_margin + width_right));
            // The new-number label and the Remove button share this position; the selection
            // handler never shows both at once.
            this.MENU_sms_numbers_num_to_add_lbl.Location = new Point(width_margin, this.MENU_sms_numbers.Location.Y + this.MENU_sms_numbers.Height + 10);
            this.MENU_sms_numbers_num_to_add_lbl.Visible = false;
            //Add item to page
            this.MENU_sms.Controls.Add(this.MENU_sms_numbers_num_to_add_lbl);

            this.MENU_sms_numbers_num_to_add = new System.Windows.Forms.TextBox();
            this.MENU_sms_numbers_num_to_add.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_numbers_num_to_add.Location = new Point(width_margin, this.MENU_sms_numbers_num_to_add_lbl.Location.Y + space_after_lbl);
            this.MENU_sms_numbers_num_to_add.Visible = false;
            this.MENU_sms.Controls.Add(this.MENU_sms_numbers_num_to_add);

            this.MENU_sms_numbers_remove = new System.Windows.Forms.Button();
            this.MENU_sms_numbers_remove.Click += new System.EventHandler(this.Event_menu_sms_remove_validated);
            this.MENU_sms_numbers_remove.Text = "Remove";
            this.MENU_sms_numbers_remove.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_numbers_remove.Height = (int)lbl_menu_sms_enable_body_minbefore.Font.Size + 30;
            this.MENU_sms_numbers_remove.Location = new Point(width_margin, this.MENU_sms_numbers.Location.Y + this.MENU_sms_numbers.Height + 10);
            this.MENU_sms_numbers_remove.Visible = false;
            this.MENU_sms.Controls.Add(this.MENU_sms_numbers_remove);

            this.MENU_sms_numbers_add = new System.Windows.Forms.Button();
            this.MENU_sms_numbers_add.Click += new System.EventHandler(this.Event_menu_sms_add_validated);
            this.MENU_sms_numbers_add.Text = "Add";
            this.MENU_sms_numbers_add.Width = (this.Width - (width_margin + width_right));
            this.MENU_sms_numbers_add.Height = (int)lbl_menu_sms_enable_body_minbefore.Font.Size + 30;
            // Sits 3 pixels under the new-number box.
            this.MENU_sms_numbers_add.Location = new Point(width_margin, this.MENU_sms_numbers_num_to_add.Location.Y + this.MENU_sms_numbers_num_to_add.Height + 3);
            this.MENU_sms_numbers_add.Visible = false;
            this.MENU_sms.Controls.Add(this.MENU_sms_numbers_add);
            /* ________________________________________________*/
            #endregion

            #region Email
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_enable = new System.Windows.Forms.Label();
            lbl_menu_email_enable.Text = "Email enabled";
            lbl_menu_email_enable.Height = (int)lbl_menu_email_enable.Font.Size + 20;
            lbl_menu_email_enable.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_enable.Location = new Point(width_margin, master_off);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_enable);

            this.MENU_email_enable = new System.Windows.Forms.ComboBox();
            this.MENU_email_enable.Items.Add("Yes");
            this.MENU_email_enable.Items.Add("No");
            // E-mail alerts are off by default.
            this.MENU_email_enable.SelectedIndex = 1;
            this.MENU_email_enable.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_enable.Location = new Point(width_margin, lbl_menu_email_enable.Location.Y + space_after_lbl);
            this.MENU_email.Controls.Add(this.MENU_email_enable);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_account = new System.Windows.Forms.Label();
            lbl_menu_email_account.Text = "Account";
            lbl_menu_email_account.Height = (int)lbl_menu_email_account.Font.Size + 20;
            lbl_menu_email_account.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_account.Location = new Point(width_margin, this.MENU_email_enable.Location.Y + space_between_items);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_account);

            this.MENU_email_account = new System.Windows.Forms.ComboBox();

            OutlookSession outlookSession;
            // Lists the names of the device's e-mail accounts. The chosen index is saved, and
            // EMAILSend sends through the combo's text; with no accounts nothing is selected.
            outlookSession = new OutlookSession();
            for (int idx_entry = 0; idx_entry < outlookSession.EmailAccounts.Count; idx_entry++)
            {
                this.MENU_email_account.Items.Add(outlookSession.EmailAccounts[idx_entry].Name);
            }
            if (this.MENU_email_account.Items.Count > 0)
            {
                this.MENU_email_account.SelectedIndex = 0;
            }
            this.MENU_email_account.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_account.Location = new Point(width_margin, lbl_menu_email_account.Location.Y + space_after_lbl);
            this.MENU_email.Controls.Add(this.MENU_email_account);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_subject = new System.Windows.Forms.Label();
            lbl_menu_email_subject.Text = "Subject";
            lbl_menu_email_subject.Height = (int)lbl_menu_email_subject.Font.Size + 20;
            lbl_menu_email_subject.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_subject.Location = new Point(width_margin, this.MENU_email_account.Location.Y + space_between_items);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_subject);

            this.MENU_email_subject = new System.Windows.Forms.TextBox();
            // Default subject; EMAILCreate reads this box directly when a message is started.
            this.MENU_email_subject.Text = "Motion Alert";
            this.MENU_email_subject.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_subject.Location = new Point(width_margin, lbl_menu_email_subject.Location.Y + space_after_lbl);
            this.MENU_email.Controls.Add(this.MENU_email_subject);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_date = new System.Windows.Forms.Label();
            lbl_menu_email_date.Text = "Subject - Add date";
            lbl_menu_email_date.Height = (int)lbl_menu_email_date.Font.Size + 20;
            lbl_menu_email_date.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_date.Location = new Point(width_margin, this.MENU_email_subject.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_date);

            this.MENU_email_date = new System.Windows.Forms.ComboBox();
            this.MENU_email_date.Items.Add("Yes");
            this.MENU_email_date.Items.Add("No");
            this.MENU_email_date.SelectedIndex = 0;
            this.MENU_email_date.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_date.Location = new Point(width_margin, lbl_menu_email_date.Location.Y + space_after_lbl);
            this.MENU_email.Controls.Add(this.MENU_email_date);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_maxpics = new System.Windows.Forms.Label();
            lbl_menu_email_maxpics.Text = "Max pics by email";
            lbl_menu_email_maxpics.Height = (int)lbl_menu_email_maxpics.Font.Size + 20;
            lbl_menu_email_maxpics.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_maxpics.Location = new Point(width_margin, this.MENU_email_date.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_maxpics);

            this.MENU_email_maxpics = new System.Windows.Forms.NumericUpDown();
            this.MENU_email_maxpics.Minimum = 1;
            this.MENU_email_maxpics.Maximum = 100000;
            this.MENU_email_maxpics.Increment = 1;
            // Pictures per message, 1 to 100000, default 10.
            this.MENU_email_maxpics.Value = 10;
            this.MENU_email_maxpics.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_maxpics.Height = (int)lbl_menu_email_maxpics.Font.Size + 30;
            this.MENU_email_maxpics.Location = new Point(width_margin, lbl_menu_email_maxpics.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_email.Controls.Add(this.MENU_email_maxpics);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_email_mailto = new System.Windows.Forms.Label();
            lbl_menu_email_mailto.Text = "Mail to";
            lbl_menu_email_mailto.Height = (int)lbl_menu_email_mailto.Font.Size + 20;
            lbl_menu_email_mailto.Width = (this.Width - (width_margin + width_right));
            lbl_menu_email_mailto.Location = new Point(width_margin, this.MENU_email_maxpics.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_email.Controls.Add(lbl_menu_email_mailto);

            this.MENU_email_mailto = new System.Windows.Forms.ListBox();
            this.MENU_email_mailto.SelectedIndexChanged += new System.EventHandler(this.Event_menu_email_mailto_idx_changed);
            // Placeholder entry, kept at index 0 like the SMS list's placeholder.
            this.MENU_email_mailto.Items.Add("(new mailto)");
            this.MENU_email_mailto.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_mailto.Location = new Point(width_margin, lbl_menu_email_mailto.Location.Y + space_after_lbl);
            this.MENU_email.Controls.Add(this.MENU_email_mailto);


            /* ________________________________________________*/
            //Create Label
            this.MENU_email_mailto_mail_to_add_lbl = new System.Windows.Forms.Label();
            this.MENU_email_mailto_mail_to_add_lbl.Text = "New mailto";
            this.MENU_email_mailto_mail_to_add_lbl.Height = (int)this.MENU_email_mailto_mail_to_add_lbl.Font.Size + 20;
            this.MENU_email_mailto_mail_to_add_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_mailto_mail_to_add_lbl.Location = new Point(width_margin, this.MENU_email_mailto.Location.Y + this.MENU_sms_numbers.Height + 10);
            this.MENU_email_mailto_mail_to_add_lbl.Visible = false;
            //Add item to page
            this.MENU_email.Controls.Add(this.MENU_email_mailto_mail_to_add_lbl);

            this.MENU_email_mailto_mail_to_add = new System.Windows.Forms.TextBox();
            this.MENU_email_mailto_mail_to_add.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_mailto_mail_to_add.Location = new Point(width_margin, this.MENU_email_mailto_mail_to_add_lbl.Location.Y + space_after_lbl);
            this.MENU_email_mailto_mail_to_add.Visible = false;
            this.MENU_email.Controls.Add(this.MENU_email_mailto_mail_to_add);

            this.MENU_email_mailto_remove = new System.Windows.Forms.Button();
            this.MENU_email_mailto_remove.Click += new System.EventHandler(this.Event_menu_email_remove_validated);
            this.MENU_email_mailto_remove.Text = "Remove";
            this.MENU_email_mailto_remove.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_mailto_remove.Height = (int)lbl_menu_email_maxpics.Font.Size + 30;
            this.MENU_email_mailto_remove.Location = new Point(width_margin, this.MENU_email_mailto.Location.Y + this.MENU_email_mailto.Height + 10);
            this.MENU_email_mailto_remove.Visible = false;
            this.MENU_email.Controls.Add(this.MENU_email_mailto_remove);

            this.MENU_email_mailto_add = new System.Windows.Forms.Button();
            this.MENU_email_mailto_add.Click += new System.EventHandler(this.Event_menu_email_add_validated);
            this.MENU_email_mailto_add.Text = "Add";
            this.MENU_email_mailto_add.Width = (this.Width - (width_margin + width_right));
            this.MENU_email_mailto_add.Height = (int)lbl_menu_email_maxpics.Font.Size + 30;
            this.MENU_email_mailto_add.Location = new Point(width_margin, this.MENU_email_mailto_mail_to_add.Location.Y + this.MENU_email_mailto_mail_to_add.Height + 3);
            this.MENU_email_mailto_add.Visible = false;
            this.MENU_email.Controls.Add(this.MENU_email_mailto_add);
            /* ________________________________________________*/
            #endregion

            #region dead_zones
            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_dead_zones_enable = new System.Windows.Forms.Label();
            lbl_menu_dead_zones_enable.Text = "Dead zones enabled";
            lbl_menu_dead_zones_enable.Height = (int)lbl_menu_dead_zones_enable.Font.Size + 20;
            lbl_menu_dead_zones_enable.Width = (this.Width - (width_margin + width_right));
            lbl_menu_dead_zones_enable.Location = new Point(width_margin, master_off);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(lbl_menu_dead_zones_enable);

            this.MENU_dead_zones_enable = new System.Windows.Forms.ComboBox();
            this.MENU_dead_zones_enable.Items.Add("Yes");
            this.MENU_dead_zones_enable.Items.Add("No");
            // Dead zones are off by default.
            this.MENU_dead_zones_enable.SelectedIndex = 1;
            this.MENU_dead_zones_enable.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_enable.Location = new Point(width_margin, lbl_menu_dead_zones_enable.Location.Y + space_after_lbl);
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_enable);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_dead_zones_resolution = new System.Windows.Forms.Label();
            lbl_menu_dead_zones_resolution.Text = "Resolution";
            lbl_menu_dead_zones_resolution.Height = (int)lbl_menu_dead_zones_resolution.Font.Size + 20;
            lbl_menu_dead_zones_resolution.Width = (this.Width - (width_margin + width_right));
            lbl_menu_dead_zones_resolution.Location = new Point(width_margin, this.MENU_dead_zones_enable.Location.Y + space_between_items);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(lbl_menu_dead_zones_resolution);

            this.MENU_dead_zones_resolution = new System.Windows.Forms.ComboBox();
            for (int cnt_resolutions = 0; cnt_resolutions < this.Resolutions.Count; cnt_resolutions++)
            {
                // Same entries and order as the camera resolution combo; Show_DeadZonesPic parses
                // this WxH text back into numbers and uses it as the mask file name.
                this.MENU_dead_zones_resolution.Items.Add(Math.Abs(this.Resolutions[cnt_resolutions].Width).ToString() + "x" + Math.Abs(this.Resolutions[cnt_resolutions].Height).ToString());
            }
            this.MENU_dead_zones_resolution.SelectedIndex = 0;
            this.MENU_dead_zones_resolution.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_resolution.Location = new Point(width_margin, lbl_menu_dead_zones_resolution.Location.Y + space_after_lbl);
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_resolution);
            /* ________________________________________________*/

            /* ________________________________________________*/
            //Create Label
            Label lbl_menu_dead_zones_penwidth = new System.Windows.Forms.Label();
            lbl_menu_dead_zones_penwidth.Text = "Pen size";
            lbl_menu_dead_zones_penwidth.Height = (int)lbl_menu_dead_zones_penwidth.Font.Size + 20;
            lbl_menu_dead_zones_penwidth.Width = (this.Width - (width_margin + width_right));
            lbl_menu_dead_zones_penwidth.Location = new Point(width_margin, this.MENU_dead_zones_resolution.Location.Y + space_between_items + 10);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(lbl_menu_dead_zones_penwidth);

            this.MENU_dead_zones_penwidth = new System.Windows.Forms.NumericUpDown();
            this.MENU_dead_zones_penwidth.Minimum = 1;
            this.MENU_dead_zones_penwidth.Maximum = 1000;
            this.MENU_dead_zones_penwidth.Increment = 1;
            // Diameter in pixels of each dot painted by the mouse handler, default 24.
            this.MENU_dead_zones_penwidth.Value = 24;
            this.MENU_dead_zones_penwidth.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_penwidth.Height = (int)lbl_menu_dead_zones_penwidth.Font.Size + 30;
            this.MENU_dead_zones_penwidth.Location = new Point(width_margin, lbl_menu_dead_zones_penwidth.Location.Y + space_after_lbl);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_penwidth);

            /* ________________________________________________*/
            //Create CheckBox
            this.MENU_dead_zones_eraser = new System.Windows.Forms.CheckBox();
            this.MENU_dead_zones_eraser.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_eraser.Height = (int)lbl_menu_dead_zones_penwidth.Font.Size + 30;
            this.MENU_dead_zones_eraser.Text = "Eraser";
            // When checked, the mouse handler paints black instead of red.
            this.MENU_dead_zones_eraser.Location = new Point(width_margin, this.MENU_dead_zones_penwidth.Location.Y + this.MENU_dead_zones_penwidth.Height + 10);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_eraser);

            /* ________________________________________________*/
            //Create Button
            this.MENU_dead_zones_save = new System.Windows.Forms.Button();
            this.MENU_dead_zones_save.Click += new System.EventHandler(this.Event_DeadZonesPic_save_button);
            this.MENU_dead_zones_save.Text = "Save";
            this.MENU_dead_zones_save.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_save.Height = (int)lbl_menu_dead_zones_penwidth.Font.Size + 30;
            this.MENU_dead_zones_save.Location = new Point(width_margin, this.MENU_dead_zones_eraser.Location.Y + this.MENU_email_mailto_mail_to_add.Height + 3);
            // Enabled by the first stroke and disabled again after saving.
            this.MENU_dead_zones_save.Enabled = false;
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_save);

            /* ________________________________________________*/
            //Create Label
            this.MENU_dead_zones_picture_lbl = new System.Windows.Forms.Label();
            this.MENU_dead_zones_picture_lbl.Text = "Draw the deads zones (red)";
            this.MENU_dead_zones_picture_lbl.Height = (int)MENU_dead_zones_picture_lbl.Font.Size + 20;
            this.MENU_dead_zones_picture_lbl.Width = (this.Width - (width_margin + width_right));
            this.MENU_dead_zones_picture_lbl.Location = new Point(width_margin, this.MENU_dead_zones_save.Location.Y + space_between_items);
            //Add item to page
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_picture_lbl);

            /* ________________________________________________*/
            #endregion
            #region Register
            if (this.registred == false)
            {
                // Built only while unregistered; CheckKEY removes this tab after a successful
                // registration.
                this.MENU_register = new System.Windows.Forms.TabPage();
                this.MENU_register.Text = "Register";
                this.MENU_register.AutoScroll = true;
                this.MENU.TabPages.Add(this.MENU_register);


                Label lbl_register_action = new System.Windows.Forms.Label();
                lbl_register_action.Text = "Request Key";
                lbl_register_action.ForeColor = Color.Gray;
                lbl_register_action.Height = (int)lbl_register_action.Font.Size + 20;
                lbl_register_action.Width = (this.Width - (width_margin + width_right));
                lbl_register_action.TextAlign = ContentAlignment.TopCenter;
                lbl_register_action.Location = new Point(width_margin, master_off);
                this.MENU_register.Controls.Add(lbl_register_action);


                Label lbl_register_deviceid = new System.Windows.Forms.Label();
                // Device code shown to the user: pieces of the raw device id and of its MD5 hex,
                // cut at offsets fixed by idx_sec and joined into 3 + 5 + 4 + 3 = 15 characters.
                // CheckKEY recomputes the same string.
                lbl_register_deviceid.Text = DeviceID.GetUniqueDeviceID().Substring((idx_sec % 2), 3)
                                           + this.crypt(DeviceID.GetUniqueDeviceID()).Substring(((idx_sec * 2) % 3), 5)
                                           + DeviceID.GetUniqueDeviceID().Substring((idx_sec % 5), 4)
                                           + this.crypt(DeviceID.GetUniqueDeviceID()).Substring(((idx_sec * 15) % 8), 3);
                lbl_register_deviceid.Height = (int)lbl_register_deviceid.Font.Size + 20;
                lbl_register_deviceid.Width = (this.Width - (width_margin + width_right));
                lbl_register_deviceid.TextAlign = ContentAlignment.TopCenter;
                lbl_register_deviceid.Location = new Point(width_margin, lbl_register_action.Location.Y + space_after_lbl);
                this.MENU_register.Controls.Add(lbl_register_deviceid);



                Label lbl_register_validationkey = new System.Windows.Forms.Label();
                lbl_register_validationkey.Text = "Validation Key";
                lbl_register_validationkey.ForeColor = Color.Gray;
                lbl_register_validationkey.Height = (int)lbl_register_validationkey.Font.Size + 20;
                lbl_register_validationkey.Width = (this.Width - (width_margin + width_right));
                lbl_register_validationkey.TextAlign = ContentAlignment.TopCenter;
                lbl_register_validationkey.Location = new Point(width_margin, lbl_register_deviceid.Location.Y + space_after_lbl * 2);
                this.MENU_register.Controls.Add(lbl_register_validationkey);



                // The user types the validation key here; the button reads it.
                this.MENU_register_validationcode = new System.Windows.Forms.TextBox();
                this.MENU_register_validationcode.Width = (this.Width - (width_margin + width_right));
                this.MENU_register_validationcode.Location = new Point(width_margin, lbl_register_validationkey.Location.Y + space_after_lbl);
                this.MENU_register.Controls.Add(this.MENU_register_validationcode);


                this.MENU_register_button = new System.Windows.Forms.Button();
                this.MENU_register_button.Click += new System.EventHandler(this.Event_menu_register_validated);
                this.MENU_register_button.Text = "Register";
                this.MENU_register_button.Width = (this.Width - (width_margin + width_right));
                this.MENU_register_button.Height = (int)lbl_register_validationkey.Font.Size + 30;
                this.MENU_register_button.Location = new Point(width_margin, this.MENU_register_validationcode.Location.Y + this.MENU_register_validationcode.Height + 3);
                this.MENU_register.Controls.Add(this.MENU_register_button);
            }
            #endregion
            // EVENT
            this.MENU_detection_save_path.GotFocus += new System.EventHandler(ShowOpenFolderDialog);
            this.MENU_detection_save_path.LostFocus += new System.EventHandler(ShowOpenFolderDialog_lostfocus);

            // The settings' combo boxes are pick-only, as on the phone: Set_settings reads their
            // SelectedItem.
            foreach (TabPage page in this.MENU.TabPages)
            {
                foreach (Control item in page.Controls)
                {
                    // Only direct children of each page are visited; every combo box in the form,
                    // including any on the Register tab, is added directly to a page before this
                    // loop.
                    if (item is ComboBox)
                    {
                        ((ComboBox)item).DropDownStyle = ComboBoxStyle.DropDownList;
                    }
                }
            }

            //Add menu to base form
            this.Controls.Add(this.MENU);
        }
        /// <summary>
        /// Keeps the option controls in step with the filter combo. Because
        /// Show_menu_filter_options also writes detection_filter, the capture loop uses the new
        /// filter before OK is pressed.
        /// </summary>
        private void Event_menu_detection_filter_cmbvaluechanged(object sender, EventArgs e)
        {
            Show_menu_filter_options();
        }
        #region SmsManagement

        /// <summary>
        /// Index 0, the placeholder, shows the entry box and Add button; any other index shows only
        /// Remove.
        /// </summary>
        private void Event_menu_sms_numbers_idx_changed(object sender, EventArgs e)
        {
            if (this.MENU_sms_numbers.SelectedIndex == 0)
            {
                //new number
                this.MENU_sms_numbers_num_to_add_lbl.Visible = true;
                this.MENU_sms_numbers_num_to_add.Visible = true;
                this.MENU_sms_numbers_add.Visible = true;
                this.MENU_sms_numbers_remove.Visible = false;
            }
            else
            {
                this.MENU_sms_numbers_num_to_add_lbl.Visible = false;
                this.MENU_sms_numbers_num_to_add.Visible = false;
                this.MENU_sms_numbers_add.Visible = false;
                this.MENU_sms_numbers_remove.Visible = true;
            }
        }
        /// <summary>
        /// Empty text is ignored, and duplicates are added as typed. The add controls are hidden
        /// and cleared, and sms_numbers is rebuilt at once, so the new number is used before OK is
        /// pressed.
        /// </summary>
        private void Event_menu_sms_add_validated(object sender, EventArgs e)
        {
            if (this.MENU_sms_numbers_num_to_add.Text != "")
            {
                this.MENU_sms_numbers.Items.Add(this.MENU_sms_numbers_num_to_add.Text);
            }
            this.MENU_sms_numbers_num_to_add_lbl.Visible = false;
            this.MENU_sms_numbers_num_to_add.Visible = false;
            this.MENU_sms_numbers_add.Visible = false;
            this.MENU_sms_numbers_remove.Visible = false;
            this.MENU_sms_numbers_num_to_add.Text = "";
            check_phone_numbers();
        }
        private void Event_menu_sms_remove_validated(object sender, EventArgs e)
        {
            // Removes the selected entry. Remove is shown only for a selection other than the
            // placeholder, so index 0 stays in place.
            this.MENU_sms_numbers.Items.RemoveAt(this.MENU_sms_numbers.SelectedIndex);
            this.MENU_sms_numbers_num_to_add_lbl.Visible = false;
            this.MENU_sms_numbers_num_to_add.Visible = false;
            this.MENU_sms_numbers_add.Visible = false;
            this.MENU_sms_numbers_remove.Visible = false;
            check_phone_numbers();
        }
        #endregion
        #region RegisterManagement

        /// <summary>
        /// Accepts only 20-character input, the length of the 7 + 6 + 7 characters CheckKEY builds
        /// for comparison.
        /// </summary>
        private void Event_menu_register_validated(object sender, EventArgs e)
        {
            if (this.MENU_register_validationcode.Text.Length != 20)
            {
                MessageBox.Show("Wrong KEY");
            }
            else
            {
                // The key file is written before the check, so any 20-character entry is stored
                // and read back by FindKey at the next start, where CheckKEY judges it again.
                this.CreateKeyFile(this.MENU_register_validationcode.Text);
                this.validationcode = this.MENU_register_validationcode.Text;


                if (this.CheckKEY() == true)
                {
                    MessageBox.Show("Registred with success !");
                }
                else
                {
                    MessageBox.Show("Wrong KEY");
                }
            }
        }
        /// <summary>
        /// Recomputes the device code shown on the Register tab, derives an expected key from it
        /// through further MD5 hashing and two FindTr passes, and compares that with
        /// validationcode. Sets registred either way and returns whether it matched.
        /// </summary>
        private bool CheckKEY()
        {
            // Same 15-character device code as the Register tab label, built with the same
            // offsets.
            string deviceid = DeviceID.GetUniqueDeviceID().Substring((idx_sec % 2), 3) + crypt(DeviceID.GetUniqueDeviceID()).Substring(((idx_sec * 2) % 3), 5) + DeviceID.GetUniqueDeviceID().Substring((idx_sec % 5), 4) + crypt(DeviceID.GetUniqueDeviceID()).Substring(((idx_sec * 15) % 8), 3);

            // Both strings are MD5 hex of a code assembled from the device code in the same way;
            // they differ only in the offset and length taken.
            string str1 = crypt(deviceid.Substring((idx_sec % 2), 3) + crypt(deviceid).Substring(((idx_sec * 2) % 3), 5) + deviceid.Substring((idx_sec % 5), 4) + crypt(deviceid).Substring(((idx_sec * 15) % 8), 3)).Substring((idx_sec % 2), 13);
            string str2 = crypt(deviceid.Substring((idx_sec % 2), 3) + crypt(deviceid).Substring(((idx_sec * 2) % 3), 5) + deviceid.Substring((idx_sec % 5), 4) + crypt(deviceid).Substring(((idx_sec * 15) % 8), 3)).Substring((idx_sec % 4), 7);

            // Builds the input for FindTr from pieces of both strings and of their hashes, at
            // offsets fixed by idx_sec.
            string str3 = crypt(str2).Substring((idx_sec % 4), 2) + crypt(str1).Substring((idx_sec % 2), 6) + crypt(str2).Substring(((idx_sec * 9) % 7), 4) + str1.Substring(((idx_sec * 2) % 5), 3);
            
            // FindTr is a Bitmap extension, so it is called on a throwaway 1x1 bitmap; only its
            // string results are used.
            Pic_temp = new Bitmap(1, 1);
            string valkey = Pic_temp.FindTr(str3);
            valkey = Pic_temp.FindTr(valkey);
            // Takes 7, 6 and 7 characters at positions 2, 9 and 30, so FindTr's second result must
            // be at least 37 characters long; the joined 20 characters are the expected key.
            valkey = valkey.Substring(2, 7) + valkey.Substring(9, 6) + valkey.Substring(30, 7);
            // A null key, as when no key file exists, never matches.
            if (this.validationcode != null && valkey == this.validationcode)
            {
                this.registred = true;

                //Delete register tab if registred
                if (this.MENU_register != null && this.MENU.TabPages.IndexOf(this.MENU_register) > 0)
                {
                    this.MENU.TabPages.RemoveAt(this.MENU.TabPages.IndexOf(this.MENU_register));
                }
                return true;
            }
            else
            {
                this.registred = false;
            }
            return false;
        }
        /// <summary>
        /// Returns the MD5 of the input's UTF-8 bytes as 32 hex characters; the x2 format already
        /// gives lowercase, so ToLower does not change the result.
        /// </summary>
        private string crypt(string input)
        {
            byte[] source;
            byte[] hash;
            source = Encoding.UTF8.GetBytes(input);
            hash = this.MD.ComputeHash(source);
            StringBuilder strBuilder = new StringBuilder();
            foreach (Byte b in hash)
            {
                strBuilder.Append(b.ToString("x2").ToLower());
            }
            return strBuilder.ToString();
        }
        /// <summary>
        /// BinaryWriter.Write(string) stores a length prefix before the text, which is what
        /// FindKey's ReadString expects; FileMode.Create replaces any earlier key file.
        /// </summary>
        private void CreateKeyFile(string keyvalue)
        {
            FileStream FS = new FileStream(AppPath + "key", FileMode.Create, FileAccess.Write);

            BinaryWriter WRITER = new BinaryWriter(FS);
            WRITER.Write("KEY=" + keyvalue);
            WRITER.Close();
        }
        /// <summary>
        /// Reads one length-prefixed string from the key file. Only a KEY=... entry is used, its
        /// value being everything after the first '='.
        /// </summary>
        private void FindKey()
        {
            if (File.Exists(AppPath + "key"))
            {
                FileStream FS = new FileStream(AppPath + "key", FileMode.Open, FileAccess.Read);
                BinaryReader READER = new BinaryReader(FS);
                string i = READER.ReadString();
                if (i != null)
                {
                    string value = "";
                    string item = "";
                    // Contains with a char argument here resolves to the LINQ extension over the
                    // string's characters, as in LoadSettings.
                    if (i.Contains('='))
                    {
                        value = i.Substring(i.IndexOf('=') + 1);
                        item = i.Substring(0, i.IndexOf('='));
                        switch (item)
                        {
                            case "KEY":
                                this.validationcode = value;
                                break;
                        }

                    }
                }
                // The reader is closed only when the file exists, because that is the only case
                // that opens it.
                READER.Close();
            }
        } 
        #endregion

        #region FoldersManagement
        /// <summary>
        /// Opens the folder picker when the save-path box gets focus. The flags stop it from
        /// reopening when focus returns to the box after the dialog closes. The dialog result
        /// replaces the text only on OK, with a trailing separator added.
        /// </summary>
        private void ShowOpenFolderDialog(object sender, EventArgs e)
        {
            // The flag stays set until a genuine LostFocus, so focus coming back to the box after
            // the dialog closes does not reopen it.
            if (this.MENU_detection_save_path_focused == false)
            {
                this.MENU_detection_save_path_focused = true;
                


                // Marks the dialog as open so that the LostFocus raised while it is shown is
                // ignored by ShowOpenFolderDialog_lostfocus.
                this.MENU_detection_save_path_showfiledialog_in = true;
                SelectFolderDialog dialog = new SelectFolderDialog();
                DialogResult result = dialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    this.MENU_detection_save_path.Text = dialog.SelectedFolder + "/";
                }
                this.MENU_detection_save_path_showfiledialog_in = false;
            }
        }
        /// <summary>
        /// Clears the guard only when the dialog is not open, so the next time the box gets focus
        /// the dialog appears again.
        /// </summary>
        private void ShowOpenFolderDialog_lostfocus(object sender, EventArgs e)
        {
            if (this.MENU_detection_save_path_focused == true && this.MENU_detection_save_path_showfiledialog_in == false)
            {
                this.MENU_detection_save_path_focused = false;
            }
        }
        #endregion

        /// <summary>
        /// Copies the list box into sms_numbers, skipping entry 0, which is the "(new number)"
        /// placeholder. The list is rebuilt whenever the placeholder is there, so removing the last
        /// number empties it.
        /// </summary>
        private void check_phone_numbers()
        {
            if (this.MENU_sms_numbers.Items.Count > 0)
            {
                this.sms_numbers = new List<string>();
                // Starts at 1 to skip the placeholder: items [placeholder, A, B] give sms_numbers
                // [A, B].
                for (int tmp = 1; tmp < this.MENU_sms_numbers.Items.Count; tmp++)
                {
                    this.sms_numbers.Add((this.MENU_sms_numbers.Items[tmp]).ToString());
                }
            }
        }


        #region EmailManagement
        /// <summary>
        /// Same pattern as the SMS list: the placeholder shows the entry box and Add, any address
        /// shows Remove.
        /// </summary>
        private void Event_menu_email_mailto_idx_changed(object sender, EventArgs e)
        {
            if (this.MENU_email_mailto.SelectedIndex == 0)
            {
                //new mailto
                this.MENU_email_mailto_mail_to_add_lbl.Visible = true;
                this.MENU_email_mailto_mail_to_add.Visible = true;
                this.MENU_email_mailto_add.Visible = true;
                this.MENU_email_mailto_remove.Visible = false;
            }
            else
            {
                this.MENU_email_mailto_mail_to_add_lbl.Visible = false;
                this.MENU_email_mailto_mail_to_add.Visible = false;
                this.MENU_email_mailto_add.Visible = false;
                this.MENU_email_mailto_remove.Visible = true;
            }
        }

        private void Event_menu_email_add_validated(object sender, EventArgs e)
        {
            // Empty text is ignored; anything else, including duplicates, is added as typed, and
            // email_mailto is rebuilt at once.
            if (this.MENU_email_mailto_mail_to_add.Text != "")
            {
                this.MENU_email_mailto.Items.Add(this.MENU_email_mailto_mail_to_add.Text);
            }
            this.MENU_email_mailto_mail_to_add_lbl.Visible = false;
            this.MENU_email_mailto_mail_to_add.Visible = false;
            this.MENU_email_mailto_add.Visible = false;
            this.MENU_email_mailto_remove.Visible = false;
            this.MENU_email_mailto_mail_to_add.Text = "";
            this.check_mailto();
        }
        private void Event_menu_email_remove_validated(object sender, EventArgs e)
        {
            // Removes the selected address; Remove is shown only for a selection other than the
            // placeholder.
            this.MENU_email_mailto.Items.RemoveAt(this.MENU_email_mailto.SelectedIndex);
            this.MENU_email_mailto_mail_to_add_lbl.Visible = false;
            this.MENU_email_mailto_mail_to_add.Visible = false;
            this.MENU_email_mailto_add.Visible = false;
            this.MENU_email_mailto_remove.Visible = false;
            this.check_mailto();
        }
        /// <summary>
        /// Same rebuild as check_phone_numbers. EMAILCreate reads the list only when a new message
        /// is started, so a change applies from the next message.
        /// </summary>
        private void check_mailto()
        {
            if (this.MENU_email_mailto.Items.Count > 0)
            {
                this.email_mailto = new List<string>();
                for (int tmp = 1; tmp < this.MENU_email_mailto.Items.Count; tmp++)
                {
                    this.email_mailto.Add((this.MENU_email_mailto.Items[tmp]).ToString());
                }
            }
        }
        #endregion

        #region FiltersManagement
        /// <summary>
        /// Copies the filter combo text into detection_filter, hides every option control, then
        /// shows the label and options of that filter; any other text leaves them all hidden.
        /// </summary>
        private void Show_menu_filter_options( )
        {
            this.detection_filter = this.MENU_detection_filter.SelectedItem.ToString();

            //hide all
            this.MENU_detection_filter_options_lbl.Visible = false;
            this.MENU_detection_filter_squares_width.Visible = false;
            this.MENU_detection_filter_squares_width_lbl.Visible = false;
            this.MENU_detection_filter_squares_minsquares.Visible = false;
            this.MENU_detection_filter_squares_minsquares_lbl.Visible = false;
            this.MENU_detection_filter_squares_sensibility.Visible = false;
            this.MENU_detection_filter_squares_sensibility_lbl.Visible = false;
            this.MENU_detection_filter_edges_sensibility.Visible = false;
            this.MENU_detection_filter_edges_sensibility_lbl.Visible = false;
            this.MENU_detection_filter_edges_minpixelsgroup.Visible = false;
            this.MENU_detection_filter_edges_minpixelsgroup_lbl.Visible = false;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering.Visible = false;
            this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Visible = false;

            switch (this.detection_filter)
            {
                case "Squares":
                    this.MENU_detection_filter_options_lbl.Visible = true;
                    this.MENU_detection_filter_squares_width.Visible = true;
                    this.MENU_detection_filter_squares_width_lbl.Visible = true;
                    this.MENU_detection_filter_squares_minsquares.Visible = true;
                    this.MENU_detection_filter_squares_minsquares_lbl.Visible = true;
                    this.MENU_detection_filter_squares_sensibility.Visible = true;
                    this.MENU_detection_filter_squares_sensibility_lbl.Visible = true;
                    break;

                case "Edges":
                    this.MENU_detection_filter_options_lbl.Visible = true;
                    this.MENU_detection_filter_edges_sensibility.Visible = true;
                    this.MENU_detection_filter_edges_sensibility_lbl.Visible = true;
                    this.MENU_detection_filter_edges_minpixelsgroup.Visible = true;
                    this.MENU_detection_filter_edges_minpixelsgroup_lbl.Visible = true;
                    this.MENU_detection_filter_edges_minpixelsgroupfiltering.Visible = true;
                    this.MENU_detection_filter_edges_minpixelsgroupfiltering_lbl.Visible = true;
                    break;
            }
        }
        #endregion

        //Store all the settings
        private void Set_settings()
        {
            //CAMERA_RESOLUTION
            int old_camera_resolution = this.camera_resolution;
            // The previous index is kept so a change can be signaled to the capture loop further
            // down.
            this.camera_resolution = this.MENU_camera_resolution.SelectedIndex;
            //CAMERA_FORMAT
            this.camera_format = this.MENU_camera_format.SelectedItem.ToString();
            //CAMERA_ROTATION
            this.camera_rotation = Int32.Parse(this.MENU_camera_rotation.SelectedItem.ToString().Substring(0,this.MENU_camera_rotation.SelectedItem.ToString().Length - 1));
    
            //DETECTION_ENABLE
            if (this.MENU_detection_enable.SelectedItem.ToString() == "Yes")
            {
                // Each Yes/No setting is true exactly when the selected text is "Yes".
                this.detection_enable = true;
            }
            else
            {
                this.detection_enable = false;
            }
            //DETECTION_SAVE_PICS_ENABLE
            if (this.MENU_detection_save_enable.SelectedItem.ToString() == "Yes")
            {
                this.detection_save_enable = true;
            }
            else
            {
                this.detection_save_enable = false;
            }
            //DETECTION_SAVE_PICS_PATH
            this.detection_save_path = this.MENU_detection_save_path.Text;
            //DETECTION_SAVE_PICS_ROTATION
            this.detection_save_rotation = Int32.Parse(this.MENU_detection_save_rotation.SelectedItem.ToString().Substring(0, this.MENU_detection_save_rotation.SelectedItem.ToString().Length - 1));
            //DETECTION_PLAY_SOUND
            if (this.MENU_detection_playsound.Text == "Yes")
            {
                // This setting and the dead-zone one below read the combo's Text rather than
                // SelectedItem; both compare with "Yes".
                this.detection_play_sound = true;
            }
            else
            {
                this.detection_play_sound = false;
            }
            //DETECTION_FILTER
            this.detection_filter = this.MENU_detection_filter.SelectedItem.ToString();
            //DETECTION_REFRESH_REF
            this.detection_refresh_ref = (int)this.MENU_detection_refresh_ref.Value;

            //DETECTION_SQUARES_WIDTH
            this.detection_filter_squares_width = (int)this.MENU_detection_filter_squares_width.Value;
            //DETECTION_SQUARES_TRIGGER
            this.detection_filter_squares_minsquares = (int)this.MENU_detection_filter_squares_minsquares.Value;
            //DETECTION_SQUARES_SENSIBILITY
            this.detection_filter_squares_sensibility = (int)this.MENU_detection_filter_squares_sensibility.Value;

            //DETECTION_EDGES_SENSIBILITY
            this.detection_filter_edges_sensibility = (int)this.MENU_detection_filter_edges_sensibility.Value;
            //DETECTION_EDGES_TRIGGER
            this.detection_filter_edges_minpixelsgroup = (int)this.MENU_detection_filter_edges_minpixelsgroup.Value;
            //DETECTION_EDGES_MIN_PIXELS
            this.detection_filter_edges_minpixelsgroupfiltering = (int)this.MENU_detection_filter_edges_minpixelsgroupfiltering.Value;

            // Only the flag is copied; the mask bitmap itself is set by Show_DeadZonesPic.
            if (this.MENU_dead_zones_enable.Text == "Yes")
            {
                this.deadzones_enabled = true;
            }
            else
            {
                this.deadzones_enabled = false;
            } 


            //RESET RESOLUTION if resolution modified
            if (this.camera_resolution != old_camera_resolution)
            {
                // On its next pass the capture loop closes the camera, waits, and reopens it at
                // the new index.
                this.Reset_resolution = true;
            }

            //SMS_ENABLE
            if (this.MENU_sms_enable.SelectedItem.ToString() == "Yes")
            {
                // SMS settings take effect on the next motion; the send timer in sms_date_send is
                // not reset here.
                this.sms_enable = true;
            }
            else
            {
                this.sms_enable = false;
            }
            //SMS_BODY
            this.sms_body = this.MENU_sms_body.Text;
            //SMS_DATE
            if (this.MENU_sms_date.SelectedItem.ToString() == "Yes")
            {
                this.sms_date = true;
            }
            else
            {
                this.sms_date = false;
            }
            //SMS_MIN_BEFORE
            this.sms_minbefore = (int)this.MENU_sms_minbefore.Value;


            //EMAIL_ENABLE
            if (this.MENU_email_enable.SelectedItem.ToString() == "Yes")
            {
                // E-mail settings apply to the next EMAILSet call; a message already being filled
                // keeps its recipients and subject.
                this.email_enable = true;
            }
            else
            {
                this.email_enable = false;
            }
            //EMAIL_Subject
            this.email_subject = this.MENU_email_subject.Text;
            //EMAIL_DATE
            if (this.MENU_email_date.SelectedItem.ToString() == "Yes")
            {
                this.email_date = true;
            }
            else
            {
                this.email_date = false;
            }
            //EMAIL_MAXPICS
            this.email_maxpics = (int)this.MENU_email_maxpics.Value;
        }

        #region CameraPreview
        /// <summary>
        /// Creates the preview box with a white background, sizes and places it through
        /// Set_Camera_viewer_format, then adds it to the form.
        /// </summary>
        private void Set_Camera_viewer()
        {
            //Create camera viewer
            this.Camera_viewer = new System.Windows.Forms.PictureBox();
            // The white background shows until Load_picture sets the first image.
            this.Camera_viewer.BackColor = Color.White;

            //Format camera
            this.Set_Camera_viewer_format();

            //Add camera preview to the form
            this.Controls.Add(this.Camera_viewer);

        }
        /// <summary>
        /// Called at startup and whenever settings are applied, so a new format or rotation resizes
        /// the existing box; a format text outside the three cases leaves mode, size and position
        /// unchanged.
        /// </summary>
        private void Set_Camera_viewer_format()
        {
            switch (this.camera_format)
            {
                case "Normal":
                    this.Camera_viewer.SizeMode = PictureBoxSizeMode.Normal;
                    // Shows the frame at camera size, centered: with a 240 x 268 form and a 320 x
                    // 240 camera at 0°, x = (240 - 320) / 2 = -40 and y = (268 - 240) / 2 = 14.
                    this.Set_Camera_viewer_width_height(Math.Abs(this.Resolutions[this.camera_resolution].Width), Math.Abs(this.Resolutions[this.camera_resolution].Height));
                    this.Camera_viewer.Location = new Point(((this.Width - this.Camera_viewer.Width) / 2), ((this.Height - this.Camera_viewer.Height) / 2));
                    break;

                case "Stretch":
                    this.Camera_viewer.SizeMode = PictureBoxSizeMode.StretchImage;
                    // Starts from the form size; Set_Camera_viewer_width_height then adjusts the
                    // height for rotation.
                    this.Set_Camera_viewer_width_height(this.Width, this.Height);
                    this.Camera_viewer.Location = new Point(0, ((this.Height - this.Camera_viewer.Height) / 2));
                    break;
                case "Stretch (keep ratio)":
                    this.Camera_viewer.SizeMode = PictureBoxSizeMode.StretchImage;
                    // Same inputs as Stretch; the keep-ratio height is worked out in
                    // Set_Camera_viewer_width_height from the camera's proportions.
                    this.Set_Camera_viewer_width_height(this.Width, this.Height);
                    this.Camera_viewer.Location = new Point(0, ((this.Height - this.Camera_viewer.Height) / 2));
                    break;
            }

        }

        /// <summary>
        /// For ±90° the box is turned: the width becomes the given height and the height depends on
        /// the format. Other rotations, including 180, keep the given width and only keep-ratio
        /// changes the height.
        /// </summary>
        private void Set_Camera_viewer_width_height(int width, int height)
        {
            // 180° does not swap sides, so it falls through to the else branch.
            if (this.camera_rotation == 90 || this.camera_rotation == -90)
            {
                this.Camera_viewer.Width = height;
                // Scale from camera width to the box width: with height 268 and a 320-wide camera,
                // ratio = 268 / 320 = 0.8375.
                float ratio = (float)height / this.Resolutions[this.camera_resolution].Width;
                switch (this.camera_format)
                {
                    case "Stretch":
                        // With the form width 240 and ratio 0.8375, the height is 240 * 0.8375 =
                        // 201.
                        this.Camera_viewer.Height = (int)(width * ratio);
                        break;
                    case "Stretch (keep ratio)":
                        // Height divided by ratio gives back the camera width: 268 / 0.8375 = 320.
                        this.Camera_viewer.Height = (int)(height / ratio);
                        break;
                    default:
                        // Normal is called with the camera size, so a 320 x 240 camera gives a
                        // 240-wide, 320-high box.
                        this.Camera_viewer.Height = width;
                        break;


                }
            }
            else
            {
                this.Camera_viewer.Width = width;
                this.Camera_viewer.Height = height;
                // Keep ratio takes the height from the width and the camera's ratio.
                if (this.camera_format == "Stretch (keep ratio)")
                {
                    // Keeps the camera's proportions across the given width: 240 wide with a 320 x
                    // 240 camera gives 240 * 240 / 320 = 180.
                    this.Camera_viewer.Height = width * this.Resolutions[this.camera_resolution].Height / this.Resolutions[this.camera_resolution].Width;
                }
            }
        }
        #endregion

        #region deadzones_management
        /// <summary>
        /// Redraws the editor for the newly chosen resolution.
        /// </summary>
        private void Event_DeadZonesPic_resolution_changed(object sender , EventArgs e)
        {
            this.Show_DeadZonesPic();
        }
        /// <summary>
        /// Writes the current drawing to the mask file for the selected resolution.
        /// </summary>
        private void Event_DeadZonesPic_save_button(object sender, EventArgs e)
        {
            this.Save_DeadZonesPic();
        }

        /// <summary>
        /// Each mouse move paints one filled circle of the pen width centered on the pointer, e.g.
        /// pen 24 at (100, 50) fills the 24 x 24 square from (88, 38). The eraser paints black, the
        /// fill of a new blank mask; otherwise it paints red (200, 0, 0).
        /// </summary>
        private void Event_DeadZonesPic_MouseMove(object sender, MouseEventArgs e)
        {
            SolidBrush paint;
            if (this.MENU_dead_zones_eraser.Checked)
            {
                paint = new SolidBrush(Color.FromArgb(0, 0, 0));
            }
            else
            {
                paint = new SolidBrush(Color.FromArgb(200, 0, 0));

            }

            // When the editor shows the camera's resolution its Image is Pic_deadzones itself, so
            // strokes reach the mask the filters use before the file is saved.
            Graphics GRAPHICS = Graphics.FromImage(this.MENU_dead_zones_picture.Image);
            GRAPHICS.FillEllipse(paint, (e.X - ((int)(this.MENU_dead_zones_penwidth.Value) / 2)), (e.Y - ((int)(this.MENU_dead_zones_penwidth.Value) / 2)), (int)(this.MENU_dead_zones_penwidth.Value), (int)(this.MENU_dead_zones_penwidth.Value));
            GRAPHICS.Dispose();
            paint.Dispose();

            // Invalidate makes the box repaint with the new stroke.
            this.MENU_dead_zones_picture.Invalidate();
            // A stroke means there are unsaved changes, so Save becomes available.
            this.MENU_dead_zones_save.Enabled = true;
        }


        /// <summary>
        /// Creates the editor box at 1 x 1; Show_DeadZonesPic gives it its real size and image.
        /// </summary>
        private void Set_DeadZonesPic()
        {
            this.MENU_dead_zones_picture = new System.Windows.Forms.PictureBox();
            this.MENU_dead_zones_picture.Width = 1;
            this.MENU_dead_zones_picture.Height = 1;
            this.MENU_dead_zones_picture.Location = new Point(1, 1);
            this.MENU_dead_zones.Controls.Add(this.MENU_dead_zones_picture);
            this.MENU_dead_zones_picture.MouseMove +=new System.Windows.Forms.MouseEventHandler(this.Event_DeadZonesPic_MouseMove);
            // Attached after LoadSettings has already set this combo's index, so that assignment
            // does not call Show_DeadZonesPic before the picture box exists.
            this.MENU_dead_zones_resolution.SelectedIndexChanged +=new System.EventHandler(this.Event_DeadZonesPic_resolution_changed);

        }
        /// <summary>
        /// Parses the selected WxH text, e.g. "640x480" gives 640 and 480, sizes the editor to
        /// match, and shows the saved mask for that resolution or a new blank one.
        /// </summary>
        private void Show_DeadZonesPic()
        {
            int dead_zones_resolution_width = Int32.Parse(this.MENU_dead_zones_resolution.Text.Substring(0, this.MENU_dead_zones_resolution.Text.IndexOf("x")));
            int dead_zones_resolution_height = Int32.Parse(this.MENU_dead_zones_resolution.Text.Substring(this.MENU_dead_zones_resolution.Text.IndexOf("x") + 1));

            this.MENU_dead_zones_picture.Width = dead_zones_resolution_width;
            this.MENU_dead_zones_picture.Height = dead_zones_resolution_height;
            // Placed 10 pixels below its label.
            this.MENU_dead_zones_picture.Location = new Point(this.MENU_dead_zones_picture_lbl.Location.X, this.MENU_dead_zones_picture_lbl.Location.Y + this.MENU_dead_zones_picture_lbl.Height + 10);
            this.MENU_dead_zones_picture.BackColor = Color.Black;

            // Creates the mask folder on first use.
            if (!Directory.Exists(this.AppPath + DIR_DeadZones))
            {
                Directory.CreateDirectory(this.AppPath + DIR_DeadZones);
            }

            //The picture already exist
            if (File.Exists(this.AppPath + DIR_DeadZones + this.MENU_dead_zones_resolution.Text + ".jpg"))
            {
                // Only when the dead-zone combo shows the same index as the camera combo does the
                // loaded image become Pic_deadzones; other resolutions are edited on a separate
                // bitmap the filters never see.
                if (this.MENU_dead_zones_resolution.SelectedIndex == this.MENU_camera_resolution.SelectedIndex)
                {
                    // The file is loaded into a bitmap that is then copied into a second Bitmap,
                    // and the copy is what the editor and the filters use.
                    this.Pic_deadzones = new Bitmap(new Bitmap(this.AppPath + DIR_DeadZones + this.MENU_dead_zones_resolution.Text + ".jpg"));
                    this.MENU_dead_zones_picture.Image = this.Pic_deadzones;
                }
                else
                {
                    Bitmap temp = new Bitmap(new Bitmap(this.AppPath + DIR_DeadZones + this.MENU_dead_zones_resolution.Text + ".jpg"));
                    this.MENU_dead_zones_picture.Image = temp;
                }
            }
            else
            {
                if (this.MENU_dead_zones_resolution.SelectedIndex == this.MENU_camera_resolution.SelectedIndex)
                {
                    // With no file yet, a new bitmap of the resolution's size is passed through
                    // AllBlack and used as the mask.
                    this.Pic_deadzones = new Bitmap(dead_zones_resolution_width, dead_zones_resolution_height).AllBlack();
                    this.MENU_dead_zones_picture.Image = this.Pic_deadzones;
                }
                else
                {
                    Bitmap temp = new Bitmap(dead_zones_resolution_width, dead_zones_resolution_height).AllBlack();
                    this.MENU_dead_zones_picture.Image = temp;
                }
            }

        }
        /// <summary>
        /// Saves under the resolution text as the name, then reloads through Show_DeadZonesPic so
        /// Pic_deadzones is the reloaded file when that resolution is the camera's.
        /// </summary>
        private void Save_DeadZonesPic()
        {
            this.MENU_dead_zones_picture.Image.Save(this.AppPath + DIR_DeadZones + this.MENU_dead_zones_resolution.Text + ".jpg", System.Drawing.Imaging.ImageFormat.Jpeg);
            this.MENU_dead_zones_save.Enabled = false;
            this.Show_DeadZonesPic();
        }

        #endregion


        #region CaptureManagement
        // Initial startup.
        private void Start_capture_thread()
        {
            //Launch camera
            if (this.Resolutions.Count > 0)
            {
                // Opens with the camera combo's index, which Set_settings has already copied into
                // camera_resolution. With an empty Resolutions list no camera is opened and no
                // thread is started.
                this.Camera.Open(this.Resolutions[this.MENU_camera_resolution.SelectedIndex]);

                // Both live files sit in AppPath/Temp/.
                Capture_temp_files = new string[] { this.AppPath + DIR_temp + "VIO_LIVE_01.jpg",
                                                    "",
                                                    this.AppPath + DIR_temp + "VIO_LIVE_02.jpg"};
                // Starts on slot 2, so the first picture goes to VIO_LIVE_02.jpg.
                Temp_file_toggle = 1;
                if (!Directory.Exists(this.AppPath + DIR_temp))
                {
                    System.IO.Directory.CreateDirectory(this.AppPath + DIR_temp);
                }

                // Leftover frames from an earlier run are deleted so none of them is decoded
                // before a new picture has been written.
                if (File.Exists(Capture_temp_files[0]))
                {
                    File.Delete(Capture_temp_files[0]);
                }
                if (File.Exists(Capture_temp_files[2]))
                {
                    File.Delete(Capture_temp_files[2]);
                }
                // The reference counter starts at 0, so the first decoded frame becomes the
                // reference once detection_refresh_ref frames have been counted.
                Pic_ref_cnt = 0;


                // Start a new thread where non-UI proccessing will be stored.
                this.Capture_thread = new Thread(Capture);
                // Runs below normal priority, beneath the UI thread.
                this.Capture_thread.Priority = ThreadPriority.BelowNormal;
                this.Capture_thread.Start();
            }
        }

        /// <summary>
        /// Each pass resets the idle timer, reopens the camera if needed, takes a picture into one
        /// live file, decodes the other one, runs detection and actions, shows the picture,
        /// refreshes the reference, and runs the trial checks when unregistered.
        /// </summary>
        private void Capture()
        {
            // Runs until quit sets flag_quit.
            while (!this.flag_quit)
            {
                //prevent blank screen
                SystemIdleTimerReset();

                if (this.Reset_resolution == true)
                {
                    // Close, a 2-second pause, then open at the new index; the flag is cleared
                    // only afterwards.
                    this.Camera.Close();
                    System.Threading.Thread.Sleep(2000);
                    this.Camera.Open(this.Resolutions[this.camera_resolution]);
                    this.Reset_resolution = false;
                }

                // The picture is taken into the slot picked by the current toggle, and the toggle
                // is flipped right after.
                this.Camera.TakePicture(this.Capture_temp_files[1 + this.Temp_file_toggle]);
                this.Temp_file_toggle = -this.Temp_file_toggle;

                // Forces a collection and waits for finalizers on every pass, so bitmaps from
                // earlier passes are released before the next decode.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // After the flip this is the other file, the one written on the previous pass; on
                // the first pass it was deleted at startup, so Pic_captured stays null and nothing
                // is processed.
                if (File.Exists(this.Capture_temp_files[1 + this.Temp_file_toggle]))
                {
                    // The file is decoded into a bitmap that is copied into a second Bitmap, and
                    // the copy becomes the frame.
                    this.Pic_captured = new Bitmap(new Bitmap(this.Capture_temp_files[1 + this.Temp_file_toggle]));
                }
                // If the file was missing, Pic_captured still holds the previous frame, which is
                // then processed again.
                if (this.Pic_captured != null)
                {
                    // Detection needs a reference frame, so it cannot run before the first
                    // refresh.
                    if (this.detection_enable == true && this.Pic_ref != null)
                    {
                        //Check if the Save threshold is reached (ex: save pic after 30 seconds of scanning)
                        if (this.detection_save_timereached == false)
                        {
                            DateTime dateTest = DateTime.Now;
                            TimeSpan timeDiffs = dateTest.Subtract(this.Appstarted);

                            // With 30 seconds, motion in the first 30 seconds is still shown and
                            // can play the sound, but Save_pic, EMAILSet and SMSCheck do nothing
                            // until the flag is set.
                            if (timeDiffs.TotalSeconds >= this.detection_save_timebeforesaving)
                            {
                                this.detection_save_timereached = true;
                            }
                        }


                        //Start detection
                        Filter();

                        //On motion detected
                        Actions_onmotiondetected();
                    }
                    // Called after detection so the viewer gets this frame's filtered picture.
                    Load_picture();


                    // Counts every processed frame, also while detection is off.
                    this.Pic_ref_cnt = this.Pic_ref_cnt + 1;
                    if (this.Pic_ref_cnt >= this.detection_refresh_ref)
                    {
                        // With detection_refresh_ref 5 the current frame replaces the reference on
                        // every fifth processed frame; the clone keeps the reference separate from
                        // the next Pic_captured.
                        this.Pic_ref = (Bitmap)this.Pic_captured.Clone();
                        this.Pic_ref_cnt = 0;
                    }

                }

                // Trial checks for an unregistered copy run on every pass.
                if (this.registred == false)
                {
                    //Warning
                    DateTime dateTest = DateTime.Now;
                    TimeSpan timeDiffs = dateTest.Subtract(Directory.GetCreationTime(this.AppPath));

                    // Seven days counted from the creation time of the application folder; once
                    // reached, a message is shown from this thread and quit runs on the UI thread
                    // through Invoke.
                    if (timeDiffs.TotalDays >= 7)
                    {
                        MessageBox.Show("Trial Version 7 days done. Thank you !");
                        this.Invoke(new ThreadStart(this.quit));
                    }
                    // 300 seconds since AppStarted; handled the same way as the day limit.
                    if (DateTime.Now.Subtract(AppStarted).TotalSeconds >= 300)
                    {
                        MessageBox.Show("Trial Version 5 minutes done. Thank you !");
                        this.Invoke(new ThreadStart(this.quit));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the chosen comparison of Pic_ref against Pic_captured through Bitmap extension
        /// methods, passing Pic_viewed, the dead-zone mask and its enable flag by ref. A filter
        /// text other than the two cases runs nothing.
        /// </summary>
        private void Filter()
        {
            switch (this.detection_filter)
            {
                case "Squares":
                    // Writes the number of squares found into
                    // detection_filter_squares_squaresdetected, using the square width and
                    // sensitivity settings.
                    Pic_ref.Filter_Squares(ref Pic_captured, ref Pic_viewed, ref Pic_deadzones, ref detection_filter_squares_squaresdetected, detection_filter_squares_width, detection_filter_squares_sensibility, true, this.deadzones_enabled);
                    break;
                case "Edges":
                    // Builds a difference image into Pic_temp with the edges sensitivity; the
                    // second call looks for groups in it, using the group filtering value, and
                    // sets detection_filter_edges_detected through ref.
                    this.Pic_temp = Pic_ref.Filter_Difference(ref Pic_captured, ref Pic_viewed, ref Pic_deadzones, detection_filter_edges_sensibility, this.deadzones_enabled);
                    this.Pic_temp.Filter_Edges_zones_in(ref this.Pic_captured, ref this.Pic_viewed, ref detection_filter_edges_detected, detection_filter_edges_minpixelsgroupfiltering, true);
                    break;
            }
        }

        /// <summary>
        /// Turns the filter's per-frame result into motion or no motion, resets that result, and
        /// then runs the motion actions or the no-motion count and e-mail check. Both e-mail steps
        /// run on the UI thread through Invoke, and the capture thread waits for them.
        /// </summary>
        private void Actions_onmotiondetected()
        {
            bool motiondetected = false;

            //Delegate
            ThreadStart onmotiondetected_noemail = null;
            ThreadStart onmotiondetected_noemail2 = null;


            //Check if there is motion ?
            switch (this.detection_filter)
            {
                case "Squares":
                    // At least minsquares squares counts as motion: with 5, a count of 5 triggers
                    // and 4 does not.
                    if (this.detection_filter_squares_squaresdetected >= this.detection_filter_squares_minsquares)
                    {
                        motiondetected = true;
                    }
                    // Reset so the next frame's count starts from zero.
                    this.detection_filter_squares_squaresdetected = 0;
                    break;
                case "Edges":
                    if (this.detection_filter_edges_detected == true)
                    {
                        motiondetected = true;
                    }
                    // Cleared so the next frame must set it again.
                    this.detection_filter_edges_detected = false;
                    break;
            }

            //Motion
            if (motiondetected == true)
            {
                //Save first pic, no delegate needed (not a separate thread)
                if (this.detection_save_enable == true)
                {
                    // Kept pictures are saved here, on the capture thread, into the user's folder;
                    // this also sets Pic_to_attach for the e-mail step below.
                    this.Save_pic(this.detection_save_path, ref this.Pic_captured);
                }

                // Email
                if (email_enable == true)
                {
                    if (onmotiondetected_noemail == null)
                    {
                        // When pictures are not kept the frame goes to the temp folder only for
                        // mailing. If EMAILSet returns true it has just sent a full message, so it
                        // is called again to start a new message with this picture: with maxpics
                        // 3, the call at counter 3 sends and resets, and the second call creates a
                        // message and attaches, leaving the counter at 1.
                        onmotiondetected_noemail = delegate
                        {
                            //Store the pic in temp storage, only if "Save pics" option is disabled
                            if (this.detection_save_enable == false)
                            {
                                this.Save_pic(this.AppPath + this.DIR_temp, ref this.Pic_captured);
                            }

                            //Deal with the Email. Return true when it's done (after X pictures, X = maxpics)
                            if (this.EMAILSet() == true)
                            {
                                this.EMAILSet();
                            }
                        };
                    }
                    // Invoke runs the delegate on the UI thread and blocks this thread until it
                    // finishes, so the save and any send complete before the next frame.
                    this.Invoke(onmotiondetected_noemail);
                }

                // Sms
                this.SMSCheck();

                // Sound - Easy to move this to task with ThreadStart, but no need

                if (this.detection_play_sound == true)
                {
                    // Plays on every motion frame, including during the startup delay.
                    this.sound.Play();
                }

                // Any motion restarts the no-motion count that EMAILCheck waits on.
                this.Cnt_no_motion_detected = 0;
            }


            //Email
            if (motiondetected == false)
            {
                // One more consecutive frame without motion.
                this.Cnt_no_motion_detected = this.Cnt_no_motion_detected + 1;

                //Task : check if there are files to send by email, based on the "no motion" detected by the camera
                if (onmotiondetected_noemail2 == null)
                {
                    onmotiondetected_noemail2 = delegate
                    {
                        this.EMAILCheck();
                    };
                }

                // EMAILCheck runs on the UI thread after every no-motion frame; it only acts once
                // the count reaches 30.
                this.Invoke(onmotiondetected_noemail2);
            }
        }

        /// <summary>
        /// Shows the latest picture in the viewer and returns false without showing anything while
        /// a camera reopen is pending or the app is quitting; otherwise returns true.
        /// </summary>
        private bool Load_picture()
        {
            if ((this.Reset_resolution == true) || (this.flag_quit == true))
            {
                return false;
            }
            // The filtered picture is shown only while detection is on and a filter has produced
            // one; otherwise the raw frame is shown.
            if (this.detection_enable == true && this.Pic_viewed != null)
            {
                // Setting the image touches a control, so it runs on the UI thread through Invoke;
                // the capture thread waits for it.
                this.Invoke(new ThreadStart(delegate
                        {
                            if (this.camera_rotation == 0)
                            {
                                this.Camera_viewer.Image = this.Pic_viewed;
                            }
                            else
                            {
                                // For a non-zero camera rotation the viewer gets the result of
                                // Rotate with that number of degrees.
                                this.Camera_viewer.Image = this.Pic_viewed.Rotate(this.camera_rotation);
                            }
                        }));

            }
            else
            {
                this.Invoke(new ThreadStart(delegate
                       {
                           if (this.camera_rotation == 0)
                           {
                               this.Camera_viewer.Image = this.Pic_captured;
                           }
                           else
                           {
                               // Same rotation rule for the raw frame.
                               this.Camera_viewer.Image = this.Pic_captured.Rotate(this.camera_rotation);
                           }
                       }));
            }

            return true;
        }

        #region picturesmanagement
        /// <summary>
        /// Saves the picture into save_path/YYYY-MM-DD/HH-mm-ss.jpg and records the path for e-mail
        /// attachment. Before the startup delay has passed it does nothing and leaves Pic_to_attach
        /// unchanged.
        /// </summary>
        private void Save_pic(string save_path, ref Bitmap pic_to_save)
        {
            if (this.detection_save_timereached == true)
            {
                string YYYY = DateTime.Now.Year.ToString();
                string MM = DateTime.Now.Month.ToString();
                string DD = DateTime.Now.Day.ToString();
                string HH = DateTime.Now.Hour.ToString();
                string mm = DateTime.Now.Minute.ToString();
                string ss = DateTime.Now.Second.ToString();

                // Single-digit parts get a leading zero: month 3 becomes "03", and 9:05:03 becomes
                // the file name 09-05-03.
                if (DateTime.Now.Month < 10) { MM = "0" + MM; }
                if (DateTime.Now.Day < 10) { DD = "0" + DD; }
                if (DateTime.Now.Hour < 10) { HH = "0" + HH; }
                if (DateTime.Now.Minute < 10) { mm = "0" + mm; }
                if (DateTime.Now.Second < 10) { ss = "0" + ss; }

                string dir_path = YYYY + "-" + MM + "-" + DD;
                string file_path = HH + "-" + mm + "-" + ss;

                // save_path is expected to end with a separator. The folder dialog appends one,
                // and the default path "/VIO/" has one.
                string path_complete = save_path + dir_path + "/" + file_path + ".jpg";

                // The date folder is created under save_path on first use.
                if (!Directory.Exists(save_path + dir_path))
                {
                    System.IO.Directory.CreateDirectory(save_path + dir_path);
                }
                if (File.Exists(path_complete))
                {
                    // Later saves in the same second get a suffix: if 09-05-03.jpg exists the next
                    // is 09-05-03_02.jpg, then _03, each suffix being "0" followed by the counter.
                    int cnt = 2;
                    while (File.Exists(path_complete))
                    {
                        string file_path_01 = "0" + cnt.ToString();
                        file_path = HH + "-" + mm + "-" + ss + "_" + file_path_01;
                        path_complete = save_path + dir_path + "/" + file_path + ".jpg";
                        cnt = cnt + 1;
                    }
                }

                //if we have to rotate the pic:
                if (this.detection_save_rotation != 0)
                {
                    // With a non-zero save rotation, the result of Rotate is what gets written.
                    pic_to_save.Rotate(this.detection_save_rotation).Save(path_complete, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else
                {
                    // JPEG is written whatever the source format.
                    pic_to_save.Save(path_complete, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                //saving the name of the last pic created for email attachement later (if activated)
                this.Pic_to_attach = path_complete;
            }
        }
        #endregion

        #region SMS
        /// <summary>
        /// Runs only when SMS is on and the startup delay has passed. The first call sends at once;
        /// later calls send only when at least sms_minbefore minutes have passed since the last
        /// round, and then every number gets its own message.
        /// </summary>
        private void SMSCheck()
        {
            if (this.sms_enable == true && this.detection_save_timereached == true)
            {
                //1. check if an sms has already been sent
                bool send_sms_now = false;
                // The first qualifying motion records the time and sends without waiting.
                if (this.sms_date_already_sent == false)
                {
                    this.sms_date_send = DateTime.Now;
                    this.sms_date_already_sent = true;
                    send_sms_now = true;
                }
                else
                {
                    TimeSpan minsdiffs = DateTime.Now.Subtract(this.sms_date_send);
                    // With sms_minbefore 10, motion 9.5 minutes after the last round sends nothing
                    // and leaves the timer alone; motion at 10 minutes or later sends and restarts
                    // the timer.
                    if (minsdiffs.TotalMinutes >= this.sms_minbefore)
                    {
                        this.sms_date_send = DateTime.Now;
                        send_sms_now = true;
                    }
                }

                //2. Send the messages to all the numbers
                if (send_sms_now == true)
                {
                    // With an empty list nothing is sent, though the round still counts and moves
                    // the timer.
                    if (this.sms_numbers.Count > 0)
                    {
                        for (int cnt_numbers = 0; cnt_numbers < this.sms_numbers.Count; cnt_numbers++)
                        {
                            // SMSSend catches its own exceptions, so a failure for one number does
                            // not stop the rest.
                            this.SMSSend(this.sms_numbers[cnt_numbers]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sends one message to one number with sms_body, plus the current time when sms_date is
        /// set; any exception is caught and dropped.
        /// </summary>
        private void SMSSend(string phone)
        {
            //Create an sms
            try
            {
                // A new message for each recipient, so each one has a single To entry.
                this.SMS = new SmsMessage();

                //Set the destination
                this.SMS.To.Add(new Recipient(phone));

                //Set the body of the message
                this.SMS.Body = sms_body;

                //Get the date (optional)
                if (sms_date)
                {
                    // The time is added after a space in the default DateTime format.
                    this.SMS.Body += " " + DateTime.Now.ToString();
                }

                //Sendit
                this.SMS.Send();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region EMAIL
        /// <summary>
        /// Returns false while collecting and true only on the call that sends. Each call below the
        /// limit starts a message if the counter is 0 and attaches Pic_to_attach; the call that
        /// finds the counter at email_maxpics sends and resets instead. With maxpics 2: attach (1),
        /// attach (2), then send and return true.
        /// </summary>
        private bool EMAILSet()
        {
            if (this.detection_save_timereached == true)
            {

                // Below the limit another picture is added; at the limit this call sends instead.
                if (this.email_picscounter < this.email_maxpics)
                {
                    //First picture, create the email message
                    if (this.email_picscounter == 0)
                    {
                        // The first picture starts a new message with the current recipients and
                        // subject.
                        this.EMAILCreate();
                    }

                    //add the picture, unless we are not able to create the mail
                    if (this.EMAIL != null)
                    {
                        // The counter goes up even when Pic_to_attach does not exist and nothing
                        // is attached.
                        this.EMAILAddPicture();

                        //raise counter
                        this.email_picscounter = this.email_picscounter + 1;
                    }
                    else
                    {
                        // Without a message the counter stays 0, so the next call tries to create
                        // one again.
                        this.email_picscounter = 0;
                    }

                    return false;
                }
                else
                {
                    // The full message is sent and dropped; the next EMAILSet starts a new one.
                    this.EMAILSend();
                    this.EMAIL = null;
                    this.email_picscounter = 0;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts frames, not time: after 30 consecutive motion-free passes a partly filled message
        /// is sent. The count is reset even when nothing is pending.
        /// </summary>
        private void EMAILCheck()
        {
            //if there is no motion detected for 1 minute, and we already have some pics attached ready to send, we send it
            if (this.Cnt_no_motion_detected >= 30)
            {
                this.Cnt_no_motion_detected = 0;
                // Only a message that already has pictures counted is sent; EMAIL is kept, but
                // with the counter at 0 the next EMAILSet creates a new one.
                if (this.EMAIL != null && this.email_picscounter > 0)
                {
                    this.EMAILSend();
                    this.email_picscounter = 0;
                }
            }
        }
        /// <summary>
        /// Starts a new message for every address in email_mailto, with the subject read directly
        /// from the subject box and, when email_date is set, the current time appended after a
        /// space.
        /// </summary>
        private void EMAILCreate()
        {
            this.EMAIL = new Microsoft.WindowsMobile.PocketOutlook.EmailMessage();
            for (int tmp = 0; tmp < this.email_mailto.Count; tmp++)
            {
                // Each address is added with a ';' appended to it.
                this.EMAIL.To.Add(new Microsoft.WindowsMobile.PocketOutlook.Recipient(this.email_mailto[tmp] + ";"));
            }

            this.EMAIL.Subject = this.MENU_email_subject.Text;

            if (this.email_date == true)
            {
                this.EMAIL.Subject = this.EMAIL.Subject + " " + DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Attaches the last saved picture if its file exists; otherwise the message is left
        /// unchanged.
        /// </summary>
        private void EMAILAddPicture()
        {
            if (File.Exists(this.Pic_to_attach))
            {
                this.EMAIL.Attachments.Add(new Microsoft.WindowsMobile.PocketOutlook.Attachment(this.Pic_to_attach));
            }
        }

        /// <summary>
        /// Sends through the account named in the account combo box. When pictures are not kept,
        /// the pictures it sent from VIO's temp folder are deleted after sending. The live frames
        /// and the picture saved for the next mail stay.
        /// </summary>
        private void EMAILSend()
        {
            // Sent through the account whose name is shown in the account combo box.
            this.EMAIL.Send(this.MENU_email_account.Text);
            //Delete the sent pictures from the temp directory if save pic is disabled
            if (this.detection_save_enable == false)
            {
                foreach (Microsoft.WindowsMobile.PocketOutlook.Attachment sent in this.EMAIL.Attachments)
                {
                    // Only attachments whose path starts with AppPath/Temp are deleted; pictures
                    // in the user's save folder are never touched.
                    if (sent.FileName.StartsWith(this.AppPath + this.DIR_temp))
                    {
                        File.Delete(sent.FileName);
                    }
                }
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Reads KEY=value lines into the controls, not the fields; Main calls Set_settings
        /// afterwards. Lines without '=' such as the blank separators SaveSettings writes, and
        /// unknown keys, are skipped. A number that does not parse throws up to the constructor,
        /// which logs it and closes the form.
        /// </summary>
        private void LoadSettings()
        {
            if (File.Exists(AppPath + FILE_settings))
            {
                FileStream FS = new FileStream(AppPath + FILE_settings, FileMode.Open, FileAccess.Read);
                StreamReader SR = new StreamReader(FS);

                string i = SR.ReadLine();
                while (i != null)
                {
                    string value = "";
                    string item = "";
                    if (i.Contains('='))
                    {
                        // The value is everything after the first '=', so SMS_BODY=a=b gives the
                        // body "a=b".
                        value = i.Substring(i.IndexOf('=') + 1);
                        item = i.Substring(0, i.IndexOf('='));
                        switch (item)
                        {
                            case "CAMERA_RESOLUTION":
                                // Both combos get the same index, so the dead-zone editor opens on
                                // the camera's resolution and Show_DeadZonesPic can set
                                // Pic_deadzones.
                                this.MENU_camera_resolution.SelectedIndex = Int32.Parse(value);
                                this.MENU_dead_zones_resolution.SelectedIndex = Int32.Parse(value);
                                break;
                            case "CAMERA_FORMAT":
                                this.MENU_camera_format.SelectedIndex = Int32.Parse(value);
                                break;
                            case "CAMERA_ROTATION":
                                this.MENU_camera_rotation.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_ENABLE":
                                this.MENU_detection_enable.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_SAVE_PICS_ENABLE":
                                this.MENU_detection_save_enable.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_SAVE_PICS_PATH":
                                // Stored as the raw text, so it keeps the trailing separator it
                                // was saved with.
                                this.MENU_detection_save_path.Text = value;
                                break;
                            case "DETECTION_SAVE_PICS_ROTATION":
                                this.MENU_detection_save_rotation.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_PLAY_SOUND":
                                this.MENU_detection_playsound.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_REFRESH_REF":
                                this.MENU_detection_refresh_ref.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_FILTER":
                                this.MENU_detection_filter.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DETECTION_SQUARES_WIDTH":
                                this.MENU_detection_filter_squares_width.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_SQUARES_TRIGGER":
                                this.MENU_detection_filter_squares_minsquares.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_SQUARES_SENSIBILITY":
                                this.MENU_detection_filter_squares_sensibility.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_EDGES_SENSIBILITY":
                                this.MENU_detection_filter_edges_sensibility.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_EDGES_TRIGGER":
                                this.MENU_detection_filter_edges_minpixelsgroup.Value = decimal.Parse(value);
                                break;
                            case "DETECTION_EDGES_MIN_PIXELS":
                                this.MENU_detection_filter_edges_minpixelsgroupfiltering.Value = decimal.Parse(value);
                                break;


                            case "SMS_ENABLE":
                                this.MENU_sms_enable.SelectedIndex = Int32.Parse(value);
                                break;
                            case "SMS_BODY":
                                this.MENU_sms_body.Text = value;
                                break;
                            case "SMS_DATE":
                                this.MENU_sms_date.SelectedIndex = Int32.Parse(value);
                                break;
                            case "SMS_MIN_BEFORE":
                                this.MENU_sms_minbefore.Value = decimal.Parse(value);
                                break;
                            case "SMS_NUMBERS":
                                // Splits on ';' and appends each piece after the placeholder:
                                // "A;B;" adds A and B, while text after the last ';' is dropped.
                                while (value.Contains(';'))
                                {
                                    this.MENU_sms_numbers.Items.Add(value.Substring(0, value.IndexOf(';')));
                                    value = value.Substring(value.IndexOf(';') + 1);
                                }
                                break;

                            case "EMAIL_ENABLE":
                                this.MENU_email_enable.SelectedIndex = Int32.Parse(value);
                                break;
                            case "EMAIL_ACCOUNT":
                                // Saved by index, so it refers to the account at that position in
                                // the current account list.
                                this.MENU_email_account.SelectedIndex = Int32.Parse(value);
                                break;
                            case "EMAIL_SUBJECT":
                                this.MENU_email_subject.Text = value;
                                break;
                            case "EMAIL_DATE":
                                this.MENU_email_date.SelectedIndex = Int32.Parse(value);
                                break;
                            case "EMAIL_MAXPICS":
                                this.MENU_email_maxpics.Value = decimal.Parse(value);
                                break;
                            case "EMAIL_MAILTO":
                                // Same ';' splitting as SMS_NUMBERS, appended after the "(new
                                // mailto)" placeholder.
                                while (value.Contains(';'))
                                {
                                    this.MENU_email_mailto.Items.Add(value.Substring(0, value.IndexOf(';')));
                                    value = value.Substring(value.IndexOf(';') + 1);
                                }
                                break;
                            case "DEADZONES_ENABLE":
                                this.MENU_dead_zones_enable.SelectedIndex = Int32.Parse(value);
                                break;
                            case "DEADZONES_PENWIDTH":
                                this.MENU_dead_zones_penwidth.Value = decimal.Parse(value);
                                break;
                        }

                    }
                    i = SR.ReadLine();
                }
                SR.Close();
            }
        }
        /// <summary>
        /// Overwrites the settings file with every control's index or value as KEY=value lines,
        /// grouped with blank lines; LoadSettings reads back the same keys.
        /// </summary>
        private void SaveSettings()
        {
            FileStream FS = new FileStream(AppPath + FILE_settings, FileMode.Create, FileAccess.Write);
            StreamWriter SW = new StreamWriter(FS);
            string temp = "";
            //CAMERA
            SW.WriteLine("CAMERA_RESOLUTION=" + this.MENU_camera_resolution.SelectedIndex.ToString());
            SW.WriteLine("CAMERA_FORMAT=" + this.MENU_camera_format.SelectedIndex.ToString());
            SW.WriteLine("CAMERA_ROTATION=" + this.MENU_camera_rotation.SelectedIndex.ToString());
            SW.WriteLine();
            //DETECTION
            SW.WriteLine("DETECTION_ENABLE=" + this.MENU_detection_enable.SelectedIndex.ToString());
            SW.WriteLine("DETECTION_SAVE_PICS_ENABLE=" + this.MENU_detection_save_enable.SelectedIndex.ToString());
            SW.WriteLine("DETECTION_SAVE_PICS_PATH=" + this.MENU_detection_save_path.Text);
            SW.WriteLine("DETECTION_SAVE_PICS_ROTATION=" + this.MENU_detection_save_rotation.SelectedIndex.ToString());
            SW.WriteLine("DETECTION_PLAY_SOUND=" + this.MENU_detection_playsound.SelectedIndex.ToString());
            // Numeric boxes are stored as their decimal text, which LoadSettings parses with
            // decimal.Parse.
            SW.WriteLine("DETECTION_REFRESH_REF=" + this.MENU_detection_refresh_ref.Value.ToString());
            SW.WriteLine("DETECTION_FILTER=" + this.MENU_detection_filter.SelectedIndex.ToString());
            //FILTER SQUARES
            SW.WriteLine("DETECTION_SQUARES_WIDTH=" + this.MENU_detection_filter_squares_width.Value.ToString());
            SW.WriteLine("DETECTION_SQUARES_TRIGGER=" + this.MENU_detection_filter_squares_minsquares.Value.ToString());
            SW.WriteLine("DETECTION_SQUARES_SENSIBILITY=" + this.MENU_detection_filter_squares_sensibility.Value.ToString());
            //FILTER EDGES
            SW.WriteLine("DETECTION_EDGES_SENSIBILITY=" + this.MENU_detection_filter_edges_sensibility.Value.ToString());
            SW.WriteLine("DETECTION_EDGES_TRIGGER=" + this.MENU_detection_filter_edges_minpixelsgroup.Value.ToString());
            SW.WriteLine("DETECTION_EDGES_MIN_PIXELS=" + this.MENU_detection_filter_edges_minpixelsgroupfiltering.Value.ToString());
            SW.WriteLine();
            //SMS
            SW.WriteLine("SMS_ENABLE=" + this.MENU_sms_enable.SelectedIndex.ToString());
            SW.WriteLine("SMS_BODY=" + this.MENU_sms_body.Text);
            SW.WriteLine("SMS_DATE=" + this.MENU_sms_date.SelectedIndex.ToString());
            SW.WriteLine("SMS_MIN_BEFORE=" + this.MENU_sms_minbefore.Value.ToString());
            temp = "";
            // Starts at 1 to skip the placeholder; every number is followed by ';', so
            // LoadSettings gets each one back, e.g. A and B give "A;B;".
            for (int tmp = 1; tmp < this.MENU_sms_numbers.Items.Count; tmp++)
            {
                temp = temp + (this.MENU_sms_numbers.Items[tmp]).ToString() + ";";
            }
            SW.WriteLine("SMS_NUMBERS=" + temp);
            SW.WriteLine();
            //EMAIL
            SW.WriteLine("EMAIL_ENABLE=" + this.MENU_email_enable.SelectedIndex.ToString());
            SW.WriteLine("EMAIL_ACCOUNT=" + this.MENU_email_account.SelectedIndex.ToString());
            SW.WriteLine("EMAIL_SUBJECT=" + this.MENU_email_subject.Text);
            SW.WriteLine("EMAIL_DATE=" + this.MENU_email_date.SelectedIndex.ToString());
            SW.WriteLine("EMAIL_MAXPICS=" + this.MENU_email_maxpics.Value.ToString());
            temp = "";
            for (int tmp = 1; tmp < this.MENU_email_mailto.Items.Count; tmp++)
            {
                // Same ';' format as the phone numbers.
                temp = temp + (this.MENU_email_mailto.Items[tmp]).ToString() + ";";
            }
            SW.WriteLine("EMAIL_MAILTO=" + temp);
            SW.WriteLine();
            //DEADZONES
            SW.WriteLine("DEADZONES_ENABLE=" + this.MENU_dead_zones_enable.SelectedIndex.ToString());
            SW.WriteLine("DEADZONES_PENWIDTH=" + this.MENU_dead_zones_penwidth.Value.ToString());
            SW.Close();
        }
        #endregion

        #region ErrorsManagement
        // So we can log errors
        private void log_error(System.Exception ex)
        {
            // The two header lines are written only when the log file does not exist yet.
            if (!File.Exists(FILE_log_errors))
            {
                FileStream FS = new FileStream(FILE_log_errors, FileMode.Create, FileAccess.Write);
                StreamWriter SW = new StreamWriter(FS);
                SW.WriteLine("VIO - LOG - ERRORS");
                SW.WriteLine("==================");
                SW.Close();
            }
            //append errors
            FileStream FSapp = new FileStream(FILE_log_errors, FileMode.Append, FileAccess.Write);
            StreamWriter SWapp = new StreamWriter(FSapp);
            // One line per error with the time, message and stack trace, separated by "|||".
            SWapp.WriteLine("DATE:" + System.DateTime.Now.ToString() + "|||Message:" + ex.Message + "|||Stack Trace:" + ex.StackTrace);
            SWapp.Close();

            // If we have an error, we will quit the application.
            this.Close();
        }
        #endregion

        #region FormEvents

        /// <summary>
        /// KeyPreview routes key presses to this handler; it does nothing.
        /// </summary>
        private void VIO_KeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        #region UIEvents
        /// <summary>
        /// Shows the settings tabs and turns the left soft key into OK; the right key is blanked
        /// and disabled until OK is pressed.
        /// </summary>
        private void MENU_main_settings_Click(object sender, EventArgs e)
        {
            if (this.MENU.Visible != true)
            {
                this.MENU.Visible = true;
                this.MENU_main_menu.Text = "";
                this.MENU_main_menu.Enabled = false;
                this.MENU_main_ok.Text = "OK";
                this.MENU_main_ok.Enabled = true;
            }
        }
        /// <summary>
        /// With settings shown, OK applies them, resizes the viewer, saves the file and restores
        /// both soft keys; with settings hidden the same key forces the user-idle power state.
        /// </summary>
        private void MENU_main_ok_Click(object sender, EventArgs e)
        {
            if (this.MENU.Visible == true)
            {
                // Set_settings must come first because Set_Camera_viewer_format reads
                // camera_format, camera_rotation and camera_resolution.
                this.Set_settings();
                this.Set_Camera_viewer_format();
                this.SaveSettings();
                this.MENU.Visible = false;
                this.MENU_main_menu.Text = "Menu";
                this.MENU_main_menu.Enabled = true;
                this.MENU_main_ok.Text = "Screen Off";
            }
            else
            {
                SetSystemPowerState(null, POWER_STATE_USERIDLE, POWER_FORCE);

            }

        }


        /// <summary>
        /// Closing the form stops the capture thread through quit.
        /// </summary>
        private void VIO_Closed(object sender, EventArgs e)
        {
            // If we just want to close the form, we should quit;
            quit();
        }

        /// <summary>
        /// Exit goes through quit, which stops the capture thread and then closes the form.
        /// </summary>
        private void MENU_main_exit_Click(object sender, EventArgs e)
        {
            // If we exit the application, quit all.
            quit();
        }

        /// <summary>
        /// Sets flag_quit so the capture loop ends after its current pass, waits about 2.5 seconds,
        /// aborts the thread and closes the form.
        /// </summary>
        private void quit()
        {
            this.flag_quit = true;
            if (this.Capture_thread != null)
            {
                this.wait_before_close = DateTime.Now;

                // We want to stop the threads before closing the app, not forcefully close them.
                do
                {
                    // The loop only measures elapsed time, so whenever a capture thread exists
                    // quit spends about 2.5 seconds here.
                    DateTime dt = DateTime.Now;
                    TimeSpan diffs = dt.Subtract(this.wait_before_close);
                    if (diffs.TotalMilliseconds >= 2500)
                    {
                        break;
                    }
                } while (true);


                // If they don't close within the time before the force close, we should force them to close.
                this.Capture_thread.Abort();
            }
            // Close runs whether or not a capture thread was started.
            this.Close();
        }


        //Menu main items validated
        private void MENU_action_validated()
        {
            // Same apply sequence as the OK key, plus updating the soft-key check marks; the
            // soft-key items use it so a single tap takes effect and is saved at once.
            this.Set_settings();
            this.Set_Camera_viewer_format();
            this.Set_Menu_main_checked();

            this.SaveSettings();
        }
        /// <summary>
        /// Index 0 of each Yes/No combo means enabled, so each menu item is checked exactly when
        /// its combo is at index 0.
        /// </summary>
        private void Set_Menu_main_checked()
        {
            if (this.MENU_detection_enable.SelectedIndex != 0)
            {
                this.MENU_main_detection_enable.Checked = false;
            }
            else
            {
                this.MENU_main_detection_enable.Checked = true;
            }
            if (this.MENU_detection_save_enable.SelectedIndex != 0)
            {
                this.MENU_main_detection_save_pics.Checked = false;
            }
            else
            {
                this.MENU_main_detection_save_pics.Checked = true;
            }
            // Filter index 0 is Squares and any other index Edges, so exactly one filter item is
            // checked.
            if (this.MENU_detection_filter.SelectedIndex == 0)
            {
                this.MENU_main_detection_filter_squares.Checked = true;
                this.MENU_main_detection_filter_edges.Checked = false;
            }
            else
            {
                this.MENU_main_detection_filter_squares.Checked = false;
                this.MENU_main_detection_filter_edges.Checked = true;
            }
            if (this.MENU_detection_playsound.SelectedIndex != 0)
            {
                this.MENU_main_detection_sound.Checked = false;
            }
            else
            {
                this.MENU_main_detection_sound.Checked = true;
            }
            if (this.MENU_email_enable.SelectedIndex != 0)
            {
                this.MENU_main_email_enable.Checked = false;
            }
            else
            {
                this.MENU_main_email_enable.Checked = true;
            }
            if (this.MENU_sms_enable.SelectedIndex != 0)
            {
                this.MENU_main_sms_enable.Checked = false;
            }
            else
            {
                this.MENU_main_sms_enable.Checked = true;
            }
            if (this.MENU_dead_zones_enable.SelectedIndex != 0)
            {
                this.MENU_main_deadzones_enable.Checked = false;
            }
            else
            {
                this.MENU_main_deadzones_enable.Checked = true;
            }
        }

        //camera
        private void MENU_main_camera_format_normal_Click(object sender, EventArgs e)
        {
            // Format items pick combo indexes 0, 1 and 2, matching Normal, Stretch and Stretch
            // (keep ratio).
            this.MENU_camera_format.SelectedIndex = 0;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_format_stretch_Click(object sender, EventArgs e)
        {
            this.MENU_camera_format.SelectedIndex = 1;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_format_stretchkeepratio_Click(object sender, EventArgs e)
        {
            this.MENU_camera_format.SelectedIndex = 2;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_rotate_0_Click(object sender, EventArgs e)
        {
            // Rotation items pick indexes 0 to 3, matching 0°, +90°, 180° and -90° in the combo.
            this.MENU_camera_rotation.SelectedIndex = 0;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_rotate_90_Click(object sender, EventArgs e)
        {
            this.MENU_camera_rotation.SelectedIndex = 1;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_rotate_180_Click(object sender, EventArgs e)
        {
            this.MENU_camera_rotation.SelectedIndex = 2;
            this.MENU_action_validated();
        }
        private void MENU_main_camera_rotate_90_sub_Click(object sender, EventArgs e)
        {
            this.MENU_camera_rotation.SelectedIndex = 3;
            this.MENU_action_validated();
        }

        //detection
        private void MENU_main_detection_enable_Click(object sender, EventArgs e)
        {
            // Flips between index 0 (Yes) and 1 (No); any index other than 0 becomes 0.
            if (this.MENU_detection_enable.SelectedIndex != 0)
            {
                this.MENU_detection_enable.SelectedIndex = 0;
            }
            else
            {
                this.MENU_detection_enable.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }
        private void MENU_main_detection_save_pics_Click(object sender, EventArgs e)
        {
            // Same flip for keeping pictures; when turned off, later pictures for e-mail go to the
            // temp folder.
            if (this.MENU_detection_save_enable.SelectedIndex != 0)
            {
                this.MENU_detection_save_enable.SelectedIndex = 0;
            }
            else
            {
                this.MENU_detection_save_enable.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }
        private void MENU_main_detection_sound_Click(object sender, EventArgs e)
        {
            // Same flip for the motion sound.
            if (this.MENU_detection_playsound.SelectedIndex != 0)
            {
                this.MENU_detection_playsound.SelectedIndex = 0;
            }
            else
            {
                this.MENU_detection_playsound.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }

        //filter
        private void MENU_main_detection_filter_edges_Click(object sender, EventArgs e)
        {
            // Edges is index 1 in the filter combo; MENU_action_validated picks up the new filter
            // at once.
            this.MENU_detection_filter.SelectedIndex = 1;
            this.MENU_action_validated();
        }
        private void MENU_main_detection_filter_squares_Click(object sender, EventArgs e)
        {
            // Squares is index 0 in the filter combo.
            this.MENU_detection_filter.SelectedIndex = 0;
            this.MENU_action_validated();
        }

        //email
        private void MENU_main_email_enable_Click(object sender, EventArgs e)
        {
            // Same flip for e-mail alerts.
            if (this.MENU_email_enable.SelectedIndex != 0)
            {
                this.MENU_email_enable.SelectedIndex = 0;
            }
            else
            {
                this.MENU_email_enable.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }

        //sms
        private void MENU_main_sms_enable_Click(object sender, EventArgs e)
        {
            // Same flip for SMS alerts.
            if (this.MENU_sms_enable.SelectedIndex != 0)
            {
                this.MENU_sms_enable.SelectedIndex = 0;
            }
            else
            {
                this.MENU_sms_enable.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }

        //deadzones
        private void MENU_main_deadzones_enable_Click(object sender, EventArgs e)
        {
            // Same flip for dead zones; only the enable flag changes, the mask stays as loaded.
            if (this.MENU_dead_zones_enable.SelectedIndex != 0)
            {
                this.MENU_dead_zones_enable.SelectedIndex = 0;
            }
            else
            {
                this.MENU_dead_zones_enable.SelectedIndex = 1;
            }
            this.MENU_action_validated();
        }

        #endregion

    }
}
