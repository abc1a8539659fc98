/*
 * Chapter (DLC) and pack ownership as ServicesController routes it to the service controller.
 */
public interface IDlcController
{
    bool IsDlcPurchased(ChaptersSettings.Chapters chapter);

    bool IsPackPurchased(PurchaseSettings.Packs pack);

    bool IsDlcInstalled(ChaptersSettings.Chapters chapter);

    void InstallDlc(ChaptersSettings.Chapters chapter);

    void PurchasePack(PurchaseSettings.Packs pack);

    float GetDlcDownloadProgress(ChaptersSettings.Chapters chapter);

    PurchaseData GetPurchaseData(PurchaseSettings.Packs pack);

    void RestorePurchases();
}
