using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class SheetDataFiller : AbstractDataFiller {
	#region "FIELDS"

   //================= SHEETS LIST ELEMENTS/BUTTONS =================//
	[Header("Sheets list elements")]
	public Transform _sheetsListRoot;
	public GameObject _listElementPrefab;

	//================= SHEET DATA FIELDS =================//
	[Header("Sheet data fields")]
	public Text _sheetName;
	public Text _chapter;
	public Text _content;
	public Image _illustration;

	#endregion "FIELDS"

	#region "PUBLIC METHODS"

	/// <summary>
	/// Before setting the elements in the left page, the right page shows only the Intro content.
	/// The first element to be displayed in the left page, if exists, will be the returned SelectableListElement.
	/// </summary>
	public SelectableListElement FillSheetsList(string[] sheets) {
		return FillList(sheets, _sheetsListRoot, _listElementPrefab, "sheet", false);
	}

	public void FillSheet(string name, string chapter, string content, Sprite illustration) {
		// Each space in the title is doubled.
		_sheetName.text = name.Replace(" ", "  ");
		_chapter.text = chapter;
        // Turns literal backslash-n and backslash-t sequences in the text into real newline and
        // tab characters.
        string processed = content.Replace("\\n", "\n");
        processed = processed.Replace("\\t", "\t");
		_content.text = processed;
		_illustration.sprite = illustration;
		StartCoroutine(ResetScrollBar());
	}

	#endregion "PUBLIC METHODS"

	#region "PRIVATE METHODS"

	IEnumerator ResetScrollBar() {
		yield return new WaitForEndOfFrame();
		// The ScrollRect must sit three parents above _content. Waiting for the end of the frame
		// lets the new text be laid out before scrolling to the top.
		Scrollbar sb = this._content.gameObject.transform.parent.parent.parent.GetComponent<ScrollRect>().verticalScrollbar;
		sb.value = 1f;
	}

	#endregion "PRIVATE METHODS"
}
