// Stand-in for the GCloud Voice SDK's IGCloudVoice (its completion-code enum and four handler delegates): types only.
namespace gcloud_voice
{
    public abstract class IGCloudVoice
    {
        public enum GCloudVoiceCompleteCode
        {
            Success,
            Failure,
        }

        public delegate void ApplyMessageKeyCompleteHandler(GCloudVoiceCompleteCode code);
        public delegate void UploadReccordFileCompleteHandler(GCloudVoiceCompleteCode code, string filepath, string fileid);
        public delegate void DownloadRecordFileCompleteHandler(GCloudVoiceCompleteCode code, string filepath, string fileid);
        public delegate void PlayRecordFilCompleteHandler(GCloudVoiceCompleteCode code, string filepath);
    }
}
