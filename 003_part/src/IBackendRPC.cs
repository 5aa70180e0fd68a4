using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Sends one encrypted request to the backend and hands back its decoded body or its error.
/// </summary>
public interface IBackendRPC
{
	IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<Dictionary<string, object>> onComplete, Action<JsonError> onError);

	IEnumerator Invoke(string url, string userId, string encryptionKey, Dictionary<string, object> json, Action<List<object>> onComplete, Action<JsonError> onError);
}
