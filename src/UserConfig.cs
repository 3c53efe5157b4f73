using System;

namespace Acclimate_Crash_Reporter;

/// <summary>
/// SMTP settings and addresses read by GetConfig, used to send reports.
/// </summary>
public struct UserConfig
{
    public String smtpServer;
    public int smtpPort;
    public bool useSSL;
    public String senderMail;
    public String senderPassword;
    public String receiverMail;
}
