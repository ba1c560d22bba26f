/*
 * Fetches a URL with a GET request inside a coroutine and passes the finished request to an
 * optional callback. Any parameters are first appended to the URL through CNetworkSys.AddUrlParam.
 * Two extension methods wrap the request's error flag and send call.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Collections.Generic;

public static class CInternet
{
	public delegate void d_OnUrlLoaded(UnityWebRequest www);

	public static bool GotError(this UnityWebRequest www) { return www.isError; }
	public static AsyncOperation SendRequest(this UnityWebRequest www) { return www.Send(); }

	//======================================

	public static Coroutine LoadUrlAsync(string Url, d_OnUrlLoaded OnUrlLoaded = null, SUrlParam[] PostParam = null)
	{ return CToo.StartCoroutine(LoadUrlAsyncSub(Url, OnUrlLoaded, PostParam)); }

	//======================================

	public static IEnumerator LoadUrlAsyncSub(string Url, d_OnUrlLoaded OnUrlLoaded = null, SUrlParam[] PostParam = null)
	{
		if (PostParam != null)
		{
			for (int i = 0; i < PostParam.Length; i++)
			{ Url = CNetworkSys.AddUrlParam(Url, PostParam[i], (i == 0)); }
		}
		var www = UnityWebRequest.Get(Url);
		yield return www.SendRequest();
		// Runs whether or not the request failed, so the callback should check GotError.
		if (OnUrlLoaded != null) OnUrlLoaded(www);
	}
}
