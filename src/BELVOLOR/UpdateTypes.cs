/*
 * Status values that update events carry, package kinds, and callbacks for zip and unzip work over
 * SharpZipLib entries. Keep the UpdateStatus order fixed: UpdatePopup takes its text key from each
 * value's position plus one, so GET_CUR_VERSION reads Local_Pre_1.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace BELVOLOR
{
    public enum UpdateStatus
    {
        GET_CUR_VERSION,
        HAVE_UPDATE,
        NO_UPDATE,
        UPDATING,
        START_UNZIP,
        UNZIPPING,
        CONTINUE_UNZIP,
        UPDATE_FINISH,
        PROGRAM_VERSION_UNMATCH,
        ERROR_OCCUR,
    }

    public enum EPackageFileType
    {
        None,
        Mini,
        Normal,
    }

    public interface IUnzipCallback
    {
        /// <summary>
        /// Returning false skips the entry.
        /// </summary>
        bool OnPreUnzip(ZipEntry _entry);

        void OnPostUnzip(ZipEntry _entry);

        void OnProgressUnzip(ZipEntry _entry, int nIndex);

        void OnFinishedUnzip(bool success);
    }

    public interface IZipCallback
    {
        /// <summary>
        /// Returning false skips the entry.
        /// </summary>
        bool OnPreZip(ZipEntry _entry);

        void OnPostZip(ZipEntry _entry);

        void OnFinished(bool success);
    }
}
