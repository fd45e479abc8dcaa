/*
 * Holds the metadata of one gallery artwork. Built from a PaintingData record, it keeps only the
 * file name and id. Built from a local file name, it sets id to -1 and parses the code, name and
 * frame number from the underscore-separated name.
 */
using UnityEngine;

public class ArtInfoData
{
    public string fileName {get; private set;}
    public string moshlingName {get; private set;}
    public string moshlingCode {get; private set;}
    public int frameNumber {get; private set;}
    public int id {get; private set;}

    public ArtInfoData(PaintingData paintingData)
    {
        fileName = paintingData.fileName;
        id = paintingData.id;
    }

    /// <summary>
    /// The PaintingData constructor parses nothing, so those fields stay unset until this runs;
    /// null or empty input leaves them unset.
    /// </summary>
    public void ParseDataFromImage(string additionnalData)
    {
        if(!string.IsNullOrEmpty(additionnalData)){
            ParseName(additionnalData);
        }
    }

    public ArtInfoData(string fileName)
    {
        this.fileName = fileName;
        id = -1;
        ParseName(fileName);
    }

    /// <summary>
    /// Reads the parts after the first underscore: "x_B1_Foo_3.jpg" gives code "B1", name "Foo" and
    /// frame 3. A name with fewer than four parts, or a frame part that is not an integer, throws.
    /// </summary>
    private void ParseName(string fileName)
    {
        string[] names = fileName.Split('_');
        moshlingCode = names[1];
        moshlingName = names[2];

        string frameNumberWithExtension = names[3];
        string frameNumberName = frameNumberWithExtension.Split('.')[0];

        frameNumber = int.Parse(frameNumberName);

        if (names.Length > 4){
            Debug.LogError("Already Submitteeddd " + names[4]);
        }
    }
}
