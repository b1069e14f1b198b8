/*
 * Response body with home rows, starting as an empty list.
 */
using System.Collections.Generic;

public class GetHomeContentResponse
{
    public List<HomeContentRowData> Rows { get; set; }

    public GetHomeContentResponse()
    {
        Rows = new List<HomeContentRowData>();
    }
}
