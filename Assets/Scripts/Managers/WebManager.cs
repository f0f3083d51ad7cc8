using UnityEngine;
using System.Collections;

public class WebManager : MonoBehaviour {

	public static WebManager instance;

	public delegate void SuccessDelegate<T>(T data);
	public delegate void FailureDelegate(string error);
	public delegate void ProgressDelegate(float progress);

	void Awake() {
		// The last component to run Awake wins. Calls made before any Awake find it null.
		instance = this;
	}

	public void DownloadText(string url, SuccessDelegate<string> success, FailureDelegate failure, ProgressDelegate progress) {
		StartCoroutine(Download(new WWW(url), www => success(www.text), failure, progress));
	}

	public void DownloadAssetBundle(string url, int version, SuccessDelegate<AssetBundle> success, FailureDelegate failure, ProgressDelegate progress) {
		StartCoroutine(Download(WWW.LoadFromCacheOrDownload(url, version), www => success(www.assetBundle), failure, progress));
	}

	/// <summary>
	/// Polls once per frame until done, then reports progress once more so listeners see the final
	/// value. Exactly one of failure or success then runs, chosen by a non-empty error. Neither is
	/// null-checked, so callers must pass both.
	/// </summary>
	IEnumerator Download(WWW www, SuccessDelegate<WWW> success, FailureDelegate failure, ProgressDelegate progress) {
		while (!www.isDone) {
			if (progress != null)
				progress(www.progress);
			yield return null;
		}
		if (progress != null)
			progress(www.progress);

		if (!string.IsNullOrEmpty(www.error))
			failure(www.error);
		else
			success(www);
	}
}
