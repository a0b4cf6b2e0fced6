/*
 * Bundles a chosen email template, layout, image style, sharing options and presentations into one
 * immutable object built through its JSON constructor.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObdaDor.OutlookAddin.Proxy
{
    public class TemplateAdvancedOptions
    {
        [JsonConstructor]
        public TemplateAdvancedOptions(EmailTemplate template, Layout layout, ImageStyle imageStyle, AdvancedOptions advancedOptions, IList<Presentation> presentations)
        {
            this.Template = template;            
            this.Layout = layout;
            this.ImageStyle = imageStyle;
            this.AdvancedOptions = advancedOptions;
            // A null presentations list becomes an empty one, so Presentations is never null.
            this.Presentations = presentations ?? new List<Presentation>(0);
        }

        public AdvancedOptions AdvancedOptions { get; private set; }

        public EmailTemplate Template { get; private set; }

        public Layout Layout { get; private set; }

        public ImageStyle ImageStyle { get; private set; }
                
        public IList<Presentation> Presentations { get; private set; }
    }
}
