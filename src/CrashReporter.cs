/*
 * A window that lets the user send one crash report by e-mail. The constructor takes the report
 * name, the files to attach and the SMTP settings, and lists the files on the form. Submit builds
 * a message from the user's text and e-mail address, attaches every file, sends it and shows a
 * localized success or failure box; the form closes afterwards either way. Abort closes the form
 * without sending.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Resources;
using System.Text;
using System.Windows.Forms;

namespace Acclimate_Crash_Reporter;

public partial class CrashReporter : Form
{
    /// <summary>
    /// Looks up the localized titles and texts of the result boxes.
    /// </summary>
    private readonly ResourceManager m_resource;
    private readonly String m_report;
    private readonly String[] m_files;
    private readonly UserConfig m_config;

    /// <summary>
    /// InitializeComponent must run first, because the controls this constructor fills are created
    /// there.
    /// </summary>
    public CrashReporter(ResourceManager resources, string report, string[] files, UserConfig config)
    {
        InitializeComponent();
        m_resource = resources;
        // Keeps only the text after the last '/', so "a/b (run7)" becomes "b (run7)"; a name
        // without '/' stays whole.
        m_report = report.Split('/').Last();
        m_files = files;
        m_config = config;
        Text = "Crash-Reporter: " + m_report;
        var fileList = new StringBuilder();
        // Puts each path on its own line; an empty array leaves the list blank.
        foreach (var file in files)
        {
            fileList.Append(file);
            fileList.Append('\n');
        }
        IncludedFilesList.Text = fileList.ToString();
        MessageBox.Focus();
    }

    private void Form1_Load(object sender, EventArgs e)
    {
    }

    private void button1_Click(object sender, EventArgs e)
    {
        try
        {
            // Disables the form while Send blocks the UI thread, so no second click can start
            // another send.
            Enabled = false;
            using var smtpServer = new SmtpClient(m_config.smtpServer, m_config.smtpPort);
            smtpServer.EnableSsl = m_config.useSSL;
            smtpServer.UseDefaultCredentials = false;
            smtpServer.Credentials =
                new System.Net.NetworkCredential(m_config.senderMail, m_config.senderPassword);
            smtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
            using var mail = new MailMessage("CrashReporter " + m_config.senderMail, m_config.receiverMail);
            // Mono's MailMessage.Dispose leaves the attachments' files open, so they are disposed too.
            using var attachments = mail.Attachments;
            mail.Subject = "Crashreport (" + m_report + ")";
            // The user's text and e-mail are sent as entered, and either may be empty.
            mail.Body =
                "This is an automatic crash-report. The user included the following message:\n\n" + MessageBox.Text +
                "\n\nE-Mail: " + EmailBox.Text;

            foreach (String file in m_files)
            {
                // A file that cannot be opened throws here, before anything is sent, and the
                // failure box shows its message.
                mail.Attachments.Add(new Attachment(file));
            }

            smtpServer.Send(mail);
            String success_title = m_resource.GetString("Success_MsgTitle");
            System.Windows.Forms.MessageBox.Show(m_resource.GetString("Success_MsgText"),
                success_title,
                System.Windows.Forms.MessageBoxButtons.OK);
        }
        catch (Exception ex)
        {
            String failure_title = m_resource.GetString("Failure_MsgTitle");
            String failure_text1 = m_resource.GetString("Failure_MsgText1");
            String failure_text2 = m_resource.GetString("Failure_MsgText2");
            // Joins the two localized parts around the exception text, for example
            // "text1:\n\ntimeout\n\ntext2.".
            System.Windows.Forms.MessageBox.Show(failure_text1 + ":\n\n" + ex.Message + "\n\n" + failure_text2 + ".",
                failure_title, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        // Mono ignores Close on a disabled form.
        Enabled = true;
        // Reached after both success and failure, so one submit always ends the form.
        Close();
    }

    private void AbortButton_Click(object sender, EventArgs e)
    {
        Close();
    }
}
