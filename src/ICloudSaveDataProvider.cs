/*
 * Source and sink of one cloud save blob: CloudSavesManager uploads what GetDataForCloud returns
 * and hands a downloaded blob to ApplyDataFromCloud.
 */
public interface ICloudSaveDataProvider
{
    byte[] GetDataForCloud();

    void ApplyDataFromCloud(byte[] data);
}
