using System;
using System.Configuration;
using System.Net;
using framework_business;

/// <summary>
/// The medical claims switch (appSetting "MediSwitchService"): whether it is online, and the delayed responses it
/// holds for the practice, each recorded once and then acknowledged.
/// </summary>
public class MediSwitch
{
    private readonly string service = ConfigurationManager.AppSettings["MediSwitchService"];

    public bool isOnline()
    {
        try
        {
            // Only a reply of exactly "online", surrounding whitespace aside, counts as online.
            using (WebClient wc = new WebClient())
                return wc.DownloadString(service + "online").Trim() == "online";
        }
        catch (WebException)
        {
            // A WebException means offline; any other exception propagates to the caller.
            return false;
        }
    }

    public void ProcessDelayed()
    {
        string practice = handler.ReturnSetup(false).code;
        using (WebClient wc = new WebClient())
        {
            string pending = wc.DownloadString(service + "responses?practice=" + Uri.EscapeDataString(practice));
            foreach (string line in pending.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // With a limit of 2, the text before the first tab is the response id, and any
                // later tabs stay in the response text.
                string[] parts = line.Split(new[] { '\t' }, 2);
                // A response is saved only when this practice has none with this id yet, so a
                // response fetched again is stored once.
                if (xData.GetTypedByCriteriaSpecific("recId", typeof(oMediSwitchResponse), "practiceCode,responseId", practice + "," + parts[0], "", "pal_", false).Count == 0)
                {
                    oMediSwitchResponse response = new oMediSwitchResponse();
                    response.practiceCode = practice;
                    response.responseId = parts[0];
                    response.response = parts.Length > 1 ? parts[1] : "";
                    response.dateReceived = DateTime.Now;
                    xData.SaveTyped("recId", typeof(oMediSwitchResponse), response, "pal_", false);
                }
                // Acknowledged whether it was just saved or was already stored.
                wc.UploadString(service + "ack?id=" + Uri.EscapeDataString(parts[0]), "");
            }
        }
    }
}
