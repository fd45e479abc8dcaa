/*
 * Static migration that renames the player's .jpg creations in the img and icons folders by moving
 * the last underscore segment to the front. It remaps the names in sub.bin the same way, so
 * submission checks still match. A name whose first segment is longer than 8 characters is left as
 * it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class GoogenheimNamingUpdater : MonoBehaviour {
    public static void RenameOldGoogenheim() {
        Debug.LogWarning("[GoogenheimNamingUpdater] RenameOldGoogenheim");
        string googenheimMyCreationImgDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/img/");
        string googenheimMyCreationIconDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/icons/");

        if (Directory.Exists(googenheimMyCreationImgDirPath)) {
            RenameAllImages(googenheimMyCreationImgDirPath);
        }
        if (Directory.Exists(googenheimMyCreationIconDirPath)) {
            RenameAllImages(googenheimMyCreationIconDirPath);
        }
        RenameAlreadySubmittedData();
    }

    private static void RenameAllImages(string folderPath) {
        Debug.LogWarning("[GoogenheimNamingUpdater] RenameAllImages");
        List<FileInfo> myCreationImagesElements = GetFolderContent(folderPath);
        for (int i = 0; i < myCreationImagesElements.Count; i++) {
            RenameFile(myCreationImagesElements[i]);
        }
    }

    private static List<FileInfo> GetFolderContent(string path) {
        List<FileInfo> result = new List<FileInfo>();
        DirectoryInfo directory = new DirectoryInfo(path);
        FileInfo[] files = directory.GetFiles();
        int nFiles = files.Length;

        for (int i = 0; i < nFiles; i++) {
            // Only files whose extension is exactly ".jpg", including the dot, are renamed.
            if (files[i].Extension == ".jpg")
                result.Add(files[i]);
        }
        return result;
    }

    private static void RenameFile(FileInfo fileInfo) {
        string oldName = fileInfo.Name;
        string newName = GetNewName(fileInfo.Name);
        // Unchanged names are skipped. FileInfo.MoveTo throws if the new name already exists in
        // the folder.
        if (oldName != newName)
            fileInfo.MoveTo(fileInfo.DirectoryName + "/" + newName);
    }

    /// <summary>
    /// Example: "a_b_c_d.jpg" splits into ["a", "b", "c", "d.jpg"], and "d" moves to the front,
    /// giving "d_a_b_c.jpg". A short first segment needs at least four segments, or the indexing
    /// throws; segments after the fourth are dropped.
    /// </summary>
    private static string GetNewName(string fileName) {
        string[] arr = fileName.Split('_');
        string firstIndex = arr[0];
        if (firstIndex.Length <= 8) {
            string secondIndex = arr[1];
            string thirdIndex = arr[2];
            string fourthIndex = arr[3].Split('.')[0];
            return fourthIndex + "_" + firstIndex + "_" + secondIndex + "_" + thirdIndex + ".jpg";
        } else {
            // A longer first segment counts as already in the new form, which keeps a second run
            // from renaming again.
            return fileName;
        }
    }

    private static void RenameAlreadySubmittedData() {
        Debug.LogWarning("[GoogenheimNamingUpdater] RenameAlreadySubmittedData");
        string googenheimMyCreationDirPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation");
        if (Directory.Exists(googenheimMyCreationDirPath)) {
            List<string> oldAlreadySubmitted = new List<string>();

            string googenheimMyCreationAlreadySubmittedDataPath = Path.Combine(Application.persistentDataPath, "Googenheim/MyCreation/sub.bin");
            if (File.Exists(googenheimMyCreationAlreadySubmittedDataPath)) {
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Open(googenheimMyCreationAlreadySubmittedDataPath, FileMode.Open);
                oldAlreadySubmitted = (List<string>)bf.Deserialize(file);
                file.Close();
                // The old list is deleted after reading. It is rewritten only when it has entries,
                // and a missing sub.bin loads as an empty list anyway.
                File.Delete(googenheimMyCreationAlreadySubmittedDataPath);
            }

            List<string> newAlreadySubmitted = new List<string>();
            for (int i = 0; i < oldAlreadySubmitted.Count; i++) {
                newAlreadySubmitted.Add(GetNewName(oldAlreadySubmitted[i]));
            }

            if (newAlreadySubmitted.Count > 0) {
                Debug.LogError("RenameAlreadySubmittedData RenameAlreadySubmittedData");
                BinaryFormatter bf = new BinaryFormatter();
                FileStream file = File.Create(googenheimMyCreationAlreadySubmittedDataPath);
                bf.Serialize(file, newAlreadySubmitted);
                file.Close();
            }
        }
    }
}
