/*
 * Shows a download alert that fetches a list of books one after another behind a progress bar.
 * Callers fill the list with SetBooksToDownload before the alert is enabled, because OnEnable
 * reads the first book's icon. OnOpen resets the shared DownloadBinding state and starts Download
 * after 0.7 s. Download awaits each SaveAssetBundle call, animates the icon between books, and
 * ends in onSuccess, onFailed or a silent stop on cancel. Update turns the book index and
 * DownloadBinding's percent into the bar and label each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlertDownloadBook : AlertBase
{
	public GameObject Icon;
	public GameObject progress;
	public GKText gktitle;
	public GKText buttonText;
	public GKText percentText;
	public GKObject cancel;
	public AlertCallback onSuccess;
	public AlertCallback onFailed;
	public AlertCallback onCancel;
	public string title;
	public Material progressMaterial;
	public string butText;
	BookDescr downloadedBook;
	/// <summary>
	/// Holds -1 outside a download run, which makes Update draw the idle bar. Otherwise it is the
	/// zero-based index of the book being saved.
	/// </summary>
	int currentBookIndex = 0;
	Texture2D iconTexture;
	/// <summary>
	/// Frame counter cycling from 0 to 59 that scrolls the stripe texture.
	/// </summary>
	long offsetX = 0;
	
	List<BookDescr> booksToDownload = new List<BookDescr>();
	Vector2 initScale = new Vector2(0.31f, 0.46f);
	
	public event OnBookDownloadedEvent onDownloaded;
	
	/// <summary>
	/// Handlers added here are removed in OnDisable, so each enable keeps one subscription. An
	/// empty list throws here because booksToDownload[0] is read.
	/// </summary>
	void OnEnable()
	{
		Icon.transform.localScale = new Vector3(0, 0, 1);
		onOpen += this.OnOpen;
		onClose += this.OnClose;
		cancel.onTap += this.OnCancelTap;
		DownloadBinding.instance.percent = 0;
		DownloadBinding.instance.additionalPercentCurrent = 0;
		DownloadBinding.instance.currentProgress = 0;
		CoreText ct = CoreText.sharedObject();
		gktitle.text = ct.getCurrentLocale(title);
		gktitle.ForceUpdateMesh();
		
		buttonText.text = ct.getCurrentLocale(butText);
		buttonText.ForceUpdateMesh();
		
		iconTexture = Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/bookIconsDownload/" + booksToDownload[0].iconPath) as Texture2D;
		Icon.renderer.material.SetTexture("_MainTex", iconTexture);
		Icon.renderer.material.SetTextureScale("_MainTex", new Vector2(1.0f, -1.0f));
		Icon.renderer.material.SetTextureOffset("_MainTex", new Vector2(0.0f, 1.0f));
	}
	
	void OnCancelTap(GKBase self, int tapCount)
	{
		playBtnClickMusic();
		Analytics.instance.LogEvent("DownloadBook.Cancel(Clicked)",AnalyticsType.FLURRY, false);
		DownloadBinding.instance.DownloadCanceled();
		Close(null);
	}
	
	void OnDisable()
	{
		onOpen -= this.OnOpen;
		onClose -= this.OnClose;
		cancel.onTap -= this.OnCancelTap;
		AssetBundleManager2.instance.UnloadResourceAsset(iconTexture);
	}

	
	protected void OnOpen()
	{
		// Halts any running download and clears the flags Download checks, so an earlier cancel or
		// connection error cannot end this run. The cancel button stays disabled until
		// StartDownload.
		DownloadBinding.instance.StopCurrentDownload();
		DownloadBinding.instance.percent = 0;
		DownloadBinding.instance.canceled = false;
		DownloadBinding.instance.additionalPercent = 0;
		DownloadBinding.instance.additionalPercentCurrent = 0;
		DownloadBinding.instance.connectionError = false;
		cancel.collider.enabled = false;
		
		StopCoroutine("Download");
		Invoke("StartDownload", 0.7f);
		Icon.transform.localScale = new Vector3(0, 0, 1);		
	}
	
	/// <summary>
	/// Unsubscribes from finish events and reports through onCancel only when the run was
	/// cancelled.
	/// </summary>
	protected void OnClose()
	{
		DownloadBinding.instance.onFinish -= onFinishDownloading;
		DownloadBinding.instance.downloadAgain = false;
		if(DownloadBinding.instance.canceled)
			if(onCancel != null) onCancel();
	}
	
	void StartDownload()
	{
		cancel.collider.enabled = true;
		StartCoroutine("Download");
	}
	
	public void SetBooksToDownload(List<BookDescr> booksToDownload)
	{
		this.booksToDownload.Clear();
		foreach(BookDescr bd in booksToDownload)
		{
			this.booksToDownload.Add(bd);
		}
	}
	
	public void SetBooksToDownload(BookDescr book)
	{
		booksToDownload.Clear();
		booksToDownload.Add(book);
	}
	
	public int GetCountBooksToDownload()
	{
		return booksToDownload.Count;
	}
	
	public BookDescr GetDownloadedBook(int index)
	{
		if(index >= 0 && index < booksToDownload.Count)
		{
			return booksToDownload[index];
		}
		else
		{
			return null;
		}
	}
	
	IEnumerator Download()
	{
		// Subscribed at the start of each run and removed in OnClose, so finish events are
		// forwarded to onDownloaded only between those two points.
		DownloadBinding.instance.onFinish += this.onFinishDownloading;
		currentBookIndex = -1;
		
		for(int i = 0; i < booksToDownload.Count; ++i)
		{
			BookDescr book = booksToDownload[i];
			
			iconTexture = AssetBundleManager2.instance.LoadResouce(LanguagesManager.sharedObject().currentLanguage + "/" + book.iconPath) as Texture2D;
			Icon.renderer.material.SetTexture("_MainTex", iconTexture);
			Icon.renderer.material.SetTextureScale("_MainTex", new Vector2(1.0f, -1.0f));
			Icon.renderer.material.SetTextureOffset("_MainTex", new Vector2(0.0f, 1.0f));
			
			Icon.transform.localScale = new Vector3(0,0,1);
			ShowImage();
			
			// Advanced before the save, so Update counts the earlier books as done while this one
			// fills.
			currentBookIndex++;
			yield return StartCoroutine(DownloadBinding.instance.SaveAssetBundle(book));
			
			// The last icon stays on screen; only earlier ones shrink away before the next
			// appears.
			if(i != booksToDownload.Count - 1)
			{
				HideImage();
			}
			
			yield return new WaitForSeconds(0.8f);
			
			// A cancel without a connection error stops quietly, and OnClose reports it through
			// onCancel. A connection error calls onFailed and stops without closing here.
			if(DownloadBinding.instance.canceled && !DownloadBinding.instance.connectionError)
			{
				yield break;
			}
			
			if(DownloadBinding.instance.connectionError)
			{
				if(onFailed != null) onFailed();
				yield break;
			}
			
		}
		
		currentBookIndex = -1;
		
		// Reached only when every book finished without a cancel or a connection error.
		Close(null);
		
		if(onSuccess != null && !DownloadBinding.instance.canceled)
			onSuccess();
		
		yield break;
	}
	
	void onFinishDownloading(BookDescr item, string status)
	{
		downloadedBook = item;
		
		if(onDownloaded != null)
			onDownloaded(downloadedBook);
	}
	
	void Update()
	{
		if (currentBookIndex < 0)
		{
			progress.renderer.sharedMaterial.SetFloat("_Progress", 0.08f);
			Icon.renderer.sharedMaterial.SetFloat("_Progress", 0.0f);
			return;
		}
		
		// Each book gets an equal share of the bar. With 3 books, currentBookIndex 1 and percent
		// 50, progress is 1/3 + 0.5/3 = 0.5, shown as 50%. The bar gets 0.5 × 0.92 + 0.08 = 0.54,
		// so it never falls below the idle 0.08.
		float progressCurrent = DownloadBinding.instance.percent / 100.0f;
		progressCurrent = currentBookIndex * (1.0f / booksToDownload.Count) + progressCurrent / booksToDownload.Count;
		int percent = (int)(progressCurrent * 100.0f);
		
		progressCurrent = progressCurrent * 0.92f + 0.08f;
		
		progress.renderer.sharedMaterial.SetFloat("_Progress", progressCurrent); 
		Icon.renderer.sharedMaterial.SetFloat("_Progress", DownloadBinding.instance.currentProgress);
				
		percentText.text = percent.ToString() + "%";
		percentText.ForceUpdateMesh();
		
		// Offsets the stripes by -offsetX/15, from 0 down to about -3.93, before wrapping back to
		// 0.
		progressMaterial.SetTextureOffset("_Stripes", new Vector2(-offsetX / 15.0f, 0.0f));
		offsetX = (offsetX + 1) % 60;
	}
	
	void Show ()
	{
		iTween.ScaleTo(Icon, iTween.Hash("time", 0.3f, "x", initScale.x, "y", initScale.y));
	}
	
	/// <summary>
	/// Resets the icon's own progress, then overshoots to 1.2× initScale while fading in; Show then
	/// settles it at initScale.
	/// </summary>
	void ShowImage() {
		DownloadBinding.instance.currentProgress = 0.0f;
		iTween.ScaleTo (Icon, iTween.Hash("time", 0.5f, "x", initScale.x * 1.2f, "y", initScale.y * 1.2f, "oncomplete", "Show", "onCompleteTarget", gameObject));
		iTween.FadeTo (Icon, iTween.Hash("time", 0.7f, "alpha", 1));
	}
	
	void Hide1 ()
	{
		iTween.ScaleTo(Icon, iTween.Hash("time", 0.5f, "x", 0.0f, "y", 0.0f));
		iTween.FadeTo (Icon, iTween.Hash ("time", 0.3f, "alpha", 0));
	}
	
	/// <summary>
	/// Grows the icon to 1.2×, then Hide1 shrinks it to zero and fades it out.
	/// </summary>
	void HideImage() {
		iTween.ScaleTo(Icon, iTween.Hash("time", 0.3f, "x", initScale.x * 1.2f, "y", initScale.y * 1.2f, "oncomplete", "Hide1", "onCompleteTarget", gameObject));
	}
	
}
