/*
 * API request for a file that retries once after a failure, first pointing the request at the
 * stored file name.
 */
using System;
using BestHTTP;
using UnityEngine;

public class BricksApi : ApiRequest {
    private readonly string m_fileName;

    public BricksApi(string endpointUrl, string fileName, HTTPMethods method = HTTPMethods.Post, string originalUrl = null, bool changeRequestUrl = true)
        : base(endpointUrl, method, originalUrl, changeRequestUrl) {
        m_fileName = fileName;
    }

    public override void Execute(Action<ApiResponse> callback = null) {
        // A failure resets and retries once through base.Execute, so a second failure reaches
        // the callback directly.
        base.Execute(delegate(ApiResponse res) {
            if (!res.IsSuccess) {
                ReuploadFileRecord();
                base.Execute(callback);
                return;
            }
            if (callback != null) {
                callback(res);
            }
        });
    }

    /// <summary>
    /// Does the same single retry as the untyped overload, but here callback must not be null.
    /// </summary>
    public override void Execute<T>(Action<ApiResponse<T>> callback) {
        base.Execute<T>(delegate(ApiResponse<T> res) {
            if (!res.IsSuccess) {
                ReuploadFileRecord();
                base.Execute<T>(callback);
                return;
            }
            callback(res);
        });
    }

    /// <summary>
    /// Drops the current HTTP request and sets Resource to the file name given at construction, so
    /// the repeated base.Execute call works from that resource.
    /// </summary>
    private void ReuploadFileRecord() {
        Request = null;
        Resource = m_fileName;
    }
}
