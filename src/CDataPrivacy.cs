/*
 * Opens the data-privacy page through Unity Analytics DataPrivacy. OpenDataPrivacyUrl sets
 * m_Fetching and requests the URL. OpenUrl clears m_Fetching on success and OnFailure clears it on
 * failure. A successful open also sets m_UrlOpened, so the next OnApplicationFocus call refetches
 * the opt-out status.
 */
using UnityEngine;
using UnityEngine.Analytics;

public static class CDataPrivacy
{
    public static bool m_Fetching = false;
    public static bool m_UrlOpened = false;

    static void OnFailure(string reason)
    {
		m_Fetching = false;
        Debug.LogWarning(string.Format("Failed to get data privacy url: {0}", (object)reason));
    }

    static void OpenUrl(string url)
    {
		m_Fetching = false;
		m_UrlOpened = true;
        Application.OpenURL(url);
    }

    public static void OpenDataPrivacyUrl()
    {
		m_Fetching = true;
        DataPrivacy.FetchPrivacyUrl(OpenUrl, OnFailure);
    }

    public static void OnApplicationFocus()
    {
        if (m_UrlOpened == true)
        {
            // The flag is cleared before the fetch, so later focus events do not refetch until
            // another URL has been opened.
            m_UrlOpened = false;
            DataPrivacy.FetchOptOutStatus();
        }
    }
    
    public static void SetAnalytics(bool On)
    {
    }
}
