/*
 * Contract for reading a loaded custom native template ad (its id, asset names, and text and image
 * bytes by key) and for reporting clicks and impressions.
 */
using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    // Client API for custom native templates.
    public interface ICustomNativeTemplateClient
    {
        string GetTemplateId();

        byte[] GetImageByteArray(string key);

        List<string> GetAvailableAssetNames();

        string GetText(string key);

        void PerformClick(string assetName);

        void RecordImpression();
    }
}
