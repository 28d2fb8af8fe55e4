/*
 * Sends HTML email through the SMTP server set in Settings, with or without one attachment, and
 * mails error reports built from exceptions. SendError writes a report of the request and the
 * whole chain of inner exceptions, sending it to the admin address with that same address as
 * sender. If that send succeeds and forwarding is on, a second copy goes out. The send methods
 * catch exceptions from building and sending the message and report them through their bool result
 * and the Error text.
 */
using System;

using System.Net.Mail;
using System.Net;

public class Mailer {
	public Mailer() {
	}

    public static void SendError(Exception ex, System.Web.HttpContext Ctxt)
    {
        try
        {
            string To = Settings.AdminEmail;
            // An empty admin address turns error reports off.
            if (To != "")
            {
                string Subject = "CMS Error Report: " + ex.Message;
                string Body = "<body style=\"font-family:verdana;font-size:10px;\">";
                string From = "", RevDNS = "", ReferPath = "", RawPath = "";
                try
                {
                    From = Ctxt.Request.ServerVariables["REMOTE_ADDR"].ToString();
                    RevDNS = ReverseDNS(From);
                    RawPath = Ctxt.Request.RawUrl;
                    ReferPath = Ctxt.Request.UrlReferrer.PathAndQuery;
                }
                catch (Exception)
                { }
                Body += "<b>From: </b>" + From + "<br/>";
                Body += "<b>Reverse DNS: </b>" + RevDNS + "<br/>";
                Body += "<b>RawPath: </b>" + RawPath + "<br/>";
                Body += "<b>Referrer: </b>" + ReferPath + "<br/><br/>";
                Body += "<b>Error Summary</b><hr/>";
                // Walks the InnerException chain outermost first, adding one section per exception
                // and a divider before each inner one.
                while (ex != null)
                {
                    Body += "<b>Message: </b>" + ex.Message + "<br/><br/>";
                    Body += "<b>Source: </b>" + ex.Source + "<br/><br/>";
                    if (ex.TargetSite != null)
                    {
                        Body += "<b>Target Site: </b>" + ex.TargetSite.ToString() + "<br/><br/>";
                    }
                    Body += "<b>Stack Trace: </b>" + ex.StackTrace + "<br/><br/>";
                    ex = ex.InnerException;
                    if (ex != null)
                    {
                        Body += "<b>Inner Exception:</b><hr/>";
                    }
                }
                Body += "</body>";
                string Error;
                // The forwarded copy is sent only after the first send succeeds.
                if (SendHTMLEmail(To, To, Subject, Body, out Error))
                {
                    if (Settings.ForwardOnExceptions)
                    {
                        SendHTMLEmail("admin@cms-vendor.example", To, Subject, Body, out Error);
                    }
                }
            }
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Returns the host name for the IP address, or an empty string when the lookup fails.
    /// </summary>
    private static string ReverseDNS(string IP)
    {
        string RevDNS = "";
        try
        {
            RevDNS = System.Net.Dns.GetHostEntry(IP).HostName;
        }
        catch (Exception) { }
        return RevDNS;
    }
	/// <summary>
	/// Returns false with the translated no_smtp message when no SMTP server is set, before any
	/// message is built.
	/// </summary>
	public static bool SendHTMLEmail(string To, string From, string Subject, string Body, out string Error) {
        if (Settings.SMTPServer.Trim() == "")
        {
            Error = Trans.T("no_smtp");
            return false;
        }
        Error = "";
        bool Success = true;
		
		try
        {
			using (MailMessage msg = new MailMessage())
			{
			msg.IsBodyHtml = true;
			msg.From = new MailAddress(From);
			msg.To.Add(new MailAddress(To));
			msg.Subject = Subject;
			// The body is wrapped in another body element, so SendError's report ends up nested
			// inside a second one.
			msg.Body = "<body>" + Body + "</body>";
			msg.Sender = new MailAddress(From);
			
			// smtp settings
			using (System.Net.Mail.SmtpClient smtp = new SmtpClient())
			{
			smtp.Host = Settings.SMTPServer;
			// SMTPPort is stored as text and converted here, so a non-numeric value throws and
			// becomes the returned Error.
			smtp.Port = Convert.ToInt32(Settings.SMTPPort);
			smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
			// Credentials are set only when a username is configured; otherwise the client keeps
			// its default credential settings.
			if (Settings.SMTPUsername != "") {
				NetworkCredential cred = new NetworkCredential(Settings.SMTPUsername, Settings.SMTPPassword);
				smtp.UseDefaultCredentials = false;
				smtp.Credentials = cred;
			}
			smtp.Send(msg);
			}
			}
				
		}
		catch (Exception ex)
		{
            // Any failure, from address parsing through the send itself, ends up here with its
            // message in Error.
            Error = ex.Message;
            Success = false;
		}
        return Success;
	}

    /// <summary>
    /// Works like the overload above but attaches the caller's stream under FileName.
    /// </summary>
    public static bool SendHTMLEmail(string To, string From, string Subject, string Body, System.IO.Stream Attach, string FileName, out string Error)
    {
        if (Settings.SMTPServer.Trim() == "")
        {
            Error = Trans.T("no_smtp");
            return false;
        }
        Error = "";
        bool Success = true;

        try
        {
            using (MailMessage msg = new MailMessage())
            {
            msg.IsBodyHtml = true;
            msg.From = new MailAddress(From);
            msg.To.Add(new MailAddress(To));
            msg.Subject = Subject;
            msg.Body = "<body>" + Body + "</body>";
            msg.Sender = new MailAddress(From);
            Attachment d = new Attachment(Attach, FileName);
            msg.Attachments.Add(d);
            // smtp settings
            using (System.Net.Mail.SmtpClient smtp = new SmtpClient())
            {
            smtp.Host = Settings.SMTPServer;
            smtp.Port = Convert.ToInt32(Settings.SMTPPort);
            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
            if (Settings.SMTPUsername != "")
            {
                NetworkCredential cred = new NetworkCredential(Settings.SMTPUsername, Settings.SMTPPassword);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = cred;
            }
            smtp.Send(msg);
            }
            }

        }
        catch (Exception ex)
        {
            Error = ex.Message;
            Success = false;
        }
        return Success;
    }
}
