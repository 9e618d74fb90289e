/// <summary>
/// Image elements of the instructions editor, behind the "Add Image" button.
/// </summary>
public partial class AddInstructionsMode
{
    public void AddImage()
    {
        throw new System.NotImplementedException("waits for: battery editor");
    }
}
