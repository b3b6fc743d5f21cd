using System.Collections.Generic;
using System.Net.Mail;
using framework_business;

/// <summary>Mails each active loyalty member once, through the mail settings of web.config.</summary>
public class Loyalty
{
    public void SendLoyaltyMembers()
    {
        HashSet<string> sent = new HashSet<string>();
        using (SmtpClient smtp = new SmtpClient())
        {
            foreach (oLoyaltyMember member in xData.GetTypedByCriteriaSpecific("recId", typeof(oLoyaltyMember), "isActive", "1", "recId", "pal_", false))
            {
                if (member.email == "" || !sent.Add(member.email.ToLowerInvariant()))
                    continue;
                using (MailMessage mail = new MailMessage())
                {
                    mail.To.Add(member.email);
                    mail.Subject = "Thank you for your loyalty";
                    mail.Body = "Dear " + member.name + " " + member.surname + ",\r\n\r\nThank you for being a loyalty member of our practice.";
                    smtp.Send(mail);
                }
            }
        }
    }
}
