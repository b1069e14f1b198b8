/*
 * Typed response: when the base response reports success, the UTF-8 body is deserialized into Data
 * using the shared JSON settings.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

public class ApiResponse<T> : ApiResponse {
    
    public ApiResponse(ApiRequest request) : base(request) {
        if (IsSuccess) {
            DeserializeData();
        }
    }

    public T Data { get; private set; }

    private void DeserializeData() {
        try {
            using (var stream = new MemoryStream(Response.Data)) {
                using (var reader = new StreamReader(stream, Encoding.UTF8)) {
                    using (var jReader = new JsonTextReader(reader)) {
                        JsonSerializer serializer = JsonSerializer.Create(s_jsonSettings);
                        Data = serializer.Deserialize<T>(jReader);
                    }
                }
            }
        }
        catch (Exception exception) {
            // Any exception, such as a malformed stream, turns the response into a 415 failure
            // carrying the exception text. Errors that the shared settings mark as handled are
            // only logged and never reach here.
            Data = default(T);
            Status = 415; // Unspported media type
            IsSuccess = false;
            Message = exception.Message;
        }
    }
}
