using System.Collections.Generic;
using System.Net.Mail;
using framework_business;
using framework_library;

/// <summary>Mails each active loyalty member once, through the mail settings of web.config.</summary>
public class Loyalty
{
    public void SendLoyaltyMembers()
    {
        HashSet<string> sent = new HashSet<string>();
        MailMessage template;
        using (SmtpClient smtp = utils.MailClient(out template))
        {
            foreach (oLoyaltyMember member in xData.GetTypedByCriteriaSpecific("recId", typeof(oLoyaltyMember), "isActive", "1", "recId", "pal_", false))
            {
                // A blank address is skipped, and so is one already mailed in any letter case,
                // because Add returns false for an address the set already holds.
                if (member.email == "" || !sent.Add(member.email.ToLowerInvariant()))
                    continue;
                // Each member gets a new message; only From is taken from the template.
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = template.From;
                    mail.To.Add(member.email);
                    mail.Subject = "Thank you for your loyalty";
                    mail.Body = "Dear " + member.name + " " + member.surname + ",\r\n\r\nThank you for being a loyalty member of our practice.";
                    smtp.Send(mail);
                }
            }
        }
    }
}
