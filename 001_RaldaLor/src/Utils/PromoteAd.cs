namespace RaldaLor.Utils
{
    public enum AdType
    {
        IMAGE = 1
    }

    /// <summary>
    /// One ad of the ad config: h1, h2 and h3 are the title, the description and the button text.
    /// </summary>
    public class PromoteAd
    {
        public AdType adType;
        public string strUrl;
        public int id;
        public int priority;
        public int showMaxCount;
        public string strTitle;
        public string strDesc;
        public string strBtn;
        public string strImg;
        public string strTag;

        public PromoteAd(AdType type, string link, int id, int priority, int count, string h1, string h2, string h3, string img, string tag)
        {
            adType = type;
            strUrl = link;
            this.id = id;
            this.priority = priority;
            showMaxCount = count;
            strTitle = h1;
            strDesc = h2;
            strBtn = h3;
            strImg = img;
            strTag = tag;
        }
    }
}
