/// <summary>
/// Holds a painting's id, file name and rating; after construction only IncreaseRating changes
/// anything, adding one to the rating on each call.
/// </summary>
public class PaintingData {

    public int id { get; private set; }
    public string fileName { get; private set; }
    public int rating { get; private set; }

    public PaintingData(int id, string fileName, int rating)
    {
        this.id = id;
        this.fileName = fileName;
        this.rating = rating;
    }

    public void IncreaseRating()
    {
        rating += 1;
    }
}
