/*
 * Saves a finished drawing as a full-size JPG plus a 300x225 icon whose embedded metadata is the
 * same timestamp, moshling code, name and frame string used for the file name, and uploads saved
 * creations through an S3Interface. Init must run first: it stores the model, adds the uploader
 * component and logs how many creations exist. When an existing creation is being edited, its old
 * image and icon are deleted before the new pair is written.
 */
using System;
using System.IO;
using UnityEngine;

public class SaveArtController : MonoBehaviour{
	const int ICON_WIDTH = 300;
	const int ICON_HEIGHT = 225;

	GoogenheimModel _googenheimModel;
    S3Interface _s3Uploader;

	public void Init(GoogenheimModel googenheimModel)
	{
		_googenheimModel = googenheimModel;

		InitS3Interface();

		var dir = Directory.GetFiles(_googenheimModel.myCreationImgDirPath);
		Debug.Log("[SaveArtController] quantity : " + dir.Length);
	}

	private void InitS3Interface()
    {
        _s3Uploader = gameObject.AddComponent<S3Interface>();
	}

	public void SaveDrawingLocally(int frameNumber, string editFileName){
		var timestamp = AppUtils.GenerateTimestamp().Substring(0, 14);

		if (!string.IsNullOrEmpty(editFileName))
		{
			RemoveSavedEditingImage(editFileName);
		}

		// save full image to disk
		var saveFileName = string.Format("{0}_{1}_{2}_{3}.jpg", timestamp, _googenheimModel.adoptedMoshlingCode, _googenheimModel.adoptedMoshlingName, frameNumber);
		// The autosaved bytes are copied unchanged, so the full image matches the autosave
		// exactly.
		byte[] bytes = File.ReadAllBytes(_googenheimModel.autoSaveImgFullPath);

		File.WriteAllBytes(_googenheimModel.myCreationImgDirPath + saveFileName, bytes);

		// save icon image with embedded metadata
		Texture2D icon = new Texture2D(2, 2);		
		icon.LoadImage(bytes);
		TextureScale.Bilinear(icon, ICON_WIDTH, ICON_HEIGHT);
		var iconData = icon.EncodeToJPG(99);
		
		var metadata = string.Format("{0}_{1}_{2}_{3}", timestamp, _googenheimModel.adoptedMoshlingCode, _googenheimModel.adoptedMoshlingName, frameNumber);
		ImageMetadata.SaveImageWithData(_googenheimModel.myCreationIconDirPath + saveFileName, iconData, metadata);
		
		// Lets Unity release assets no longer referenced, such as the icon texture.
		Resources.UnloadUnusedAssets();
	}

	private void RemoveSavedEditingImage(string editFileName)
	{
		// Image and icon share one file name, so a single name removes both.
		File.Delete(_googenheimModel.myCreationImgDirPath + editFileName);
		File.Delete(_googenheimModel.myCreationIconDirPath + editFileName);
	}

	public void SubmitDrawingToCloud(string fileName, bool isForCompetition, Action<string> onSubmitSuccess, Action onSubmitFailed)
	{
		string fullSubmitPath = _googenheimModel.submissionUrlSubFolder;
		// Competition entries go to a folder named after the lowercased topic, e.g. topic "Space"
		// gives "googenheim2/competition/space/".
		if (isForCompetition)
		{
			fullSubmitPath = "googenheim2/competition/" + _googenheimModel.competitionModel.topic.ToLower() + "/";
		}

		var path = _googenheimModel.myCreationImgDirPath + fileName;
		var bytes = File.ReadAllBytes(path);
		UploadableAsset uploadableAsset = new UploadableAsset(fileName, bytes);

		_s3Uploader.UploadAsset(uploadableAsset, fullSubmitPath, onSubmitSuccess, onSubmitFailed);
	}
}
