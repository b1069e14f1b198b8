/// <summary>
/// The outcome of a RestRequest: whether the server answered with success, its status and text,
/// and the data read from the answer.
/// </summary>
public class Result<T>
{
    private readonly ApiResponse response;

    public Result(ApiResponse response, T data)
    {
        this.response = response;
        Data = data;
    }

    public bool IsSuccess { get { return response.IsSuccess; } }

    public int Status { get { return response.Status; } }

    public string StringResponse { get { return response.StringResponse; } }

    public T Data { get; private set; }

    public override string ToString()
    {
        return response.ToString();
    }
}
