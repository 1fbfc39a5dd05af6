using log4net;
using UnityEngine;
using UnityEngine.UI;

namespace Zeus.Localisation
{
    /// <summary>
    /// Simple wrapper around a UGUI text to automate language translations
    /// </summary>
    public class LocalisedText : Text
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(LocalisedText));
        
        /// <summary>
        /// The translation key for this piece of text
        /// </summary>
        public string LocalisedKey;

        /// <summary>
        /// Called by Unity on when we start
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // With a key, the text is only registered while debug logging is on; this class never
            // replaces the text with a lookup.
            if (!string.IsNullOrEmpty(this.LocalisedKey))
            {
                if (logger.IsDebugEnabled)
                {
                    logger.DebugFormat("Discovered Text Component with Localisation Key: {0}", this.LocalisedKey);
                    LocalisationManager.Instance.RegisterKey(this.LocalisedKey, this.text);
                }
            }
            else if (logger.IsErrorEnabled)
            {
                GameObject gameObject = this.gameObject;
                string objectName = gameObject.name;

                // Walks up to an object named "UI Root"; if none is above, parent becomes null and
                // this throws NullReferenceException.
                while (gameObject.name != "UI Root")
                {
                    gameObject = gameObject.transform.parent.gameObject;
                    objectName = gameObject.name + "/" + objectName;
                }

                logger.Error(new UnityObjectPair(string.Format("No localisation key found on Text Component on '{0}'", objectName), this.gameObject));

            }
        }
    }
}
