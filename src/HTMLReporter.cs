/*
 * Writes an import log as one HTML page through the Reporter base class. When header export is on,
 * construction writes the doctype, CSS classes and an expand/contract script, then opens the body.
 * Each message is then wrapped in a styled span picked from its MODE and followed by a line break,
 * and CloseLogFile closes body and html before the base closes the log. Helper methods build tags,
 * quoted attributes and collapsible div sections whose numeric ids match the lookups in the
 * generated script.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace ImporterClassLibrary
{
    public class HTMLReporter : Reporter
    {
        /// <summary>
        /// Suffix that CreateUniqueLogFileName appends to the import file's base name.
        /// </summary>
        public static string LOG_FILE_NAME = "_Report.html";

        public static string HEADING1_TAG = "h1";
        public static string HEADING2_TAG = "h2";
        public static string HEADING3_TAG = "h3";

        /// <summary>
        /// These class names are read both by the CSS rules in OutputStyle and by the span class
        /// attributes from HTMLFormat, so renaming one keeps both in step.
        /// </summary>
        public static string STYLE_ERROR = "err";
        public static string STYLE_WARNING = "war";
        public static string STYLE_GENERAL = "gen";
        public static string STYLE_ERROR_ITALIC = "erri";

        public static string FONT_FAMILY = "verdana";

        public static string SPAN_TAG = "span";
        public static string QUOTE = "\"";

        public static string NEWLINE_TAG = "<br />";

        // Embedded image mode
        private static string minusGIFStrEmbeddedImage = "data:image/gif;base64,R0lGODlhEAAQAJECAP///wAAAP///wAAACH5BAEAAAIALAAAAAAQABAAAAIplI+py60BowwpgIsxRTbnfXTeBRriWArdRFaj5r5Aenq0PFfT5PS+UAAAOw== ";
        public static string plusGIFStrEmbeddedImage = "data:image/gif;base64,R0lGODlhEAAQAJECAP///wAAAP///wAAACH5BAEAAAIALAAAAAAQABAAAAIplI+py60BowwpgIsxRTbnfXSXCIAGiVajNKra544w581hrVXT5PS+UAAAOw== ";

        private enum IMAGEMODE { USE_LOCAL_IMAGE_FILE, USE_EMBEDDED_IMAGE };

        /// <summary>
        /// Private and not assigned in this class, so it keeps its default, the first member
        /// USE_LOCAL_IMAGE_FILE, and the constructor's switch picks the local image paths.
        /// </summary>
        private IMAGEMODE imageMode;
        /// <summary>
        /// Not assigned in this class, so it stays false: sections get no toggle image and the
        /// script sets no image sources.
        /// </summary>
        private bool showGIFs;
        private bool exportHeaderAndFooter = true;

        /// <summary>
        /// Filled by the constructor's switch before StartDoc runs, because OutputJavaScript writes
        /// them into the script.
        /// </summary>
        private string minusGIFStr = "";
        private string plusGIFStr = "";

        public static string CreateUniqueLogFileName(string importFileName)
        {
            // For "in/orders.csv" the result is "in" combined with "orders_Report.html", so the
            // report sits beside the import file. A bare file name gives an empty directory, and
            // the combined path is just the report name.
            string reportName = Path.GetFileNameWithoutExtension(importFileName);

            return Path.Combine(Path.GetDirectoryName(importFileName), reportName + LOG_FILE_NAME);
        }

        public HTMLReporter(string logFileName, bool loggingToFile, bool exportHeaderAndFooter)
            : base(logFileName, loggingToFile)
        {
            // Runs after the base constructor and before the header is written, so the script
            // emitted by StartDoc sees the chosen image sources.
            switch (imageMode)
            {
                case IMAGEMODE.USE_LOCAL_IMAGE_FILE:    // use this mode in development so that images are refreshed from local file system
                    minusGIFStr = "file://C:/temp/images/minus.gif";
                    plusGIFStr = "file://C:/temp/images/plus.gif";
                    break;

                case IMAGEMODE.USE_EMBEDDED_IMAGE:    // use this mode when releasing the software - avoids the need for local files but it means that html opens more slowly because of larger file size
                    minusGIFStr = minusGIFStrEmbeddedImage;
                    plusGIFStr = plusGIFStrEmbeddedImage;
                    break;
            }

            this.exportHeaderAndFooter = exportHeaderAndFooter;

            // The order is doctype, style and script, then title, then body. With this flag false,
            // no wrapper is written here and CloseLogFile adds no closing tags, leaving a bare
            // fragment.
            if (exportHeaderAndFooter)
            {
                StartDoc();
                OutputTitle();
                StartBody();
            }
        }

        /// <summary>
        /// Header and footer are written by default.
        /// </summary>
        public HTMLReporter(string logFileName, bool loggingToFile) : this(logFileName, loggingToFile, true)
        {
        }

        public void OutputTitle()
        {
        }

        private void StartDoc()
        {
            Output("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0//EN\">");
            Output("<html>");
            
            // required to open content in IE with no questions asked - apparently it's a security/loosening thing
            Output("<!-- saved from url=(0014)about:internet -->");

            // Style and script are written straight after the html tag, before the body, without a
            // head element.
            OutputStyle();
            OutputJavaScript();
        }

        private void OutputStyle()
        {
            Output("<style type=\"text/css\">");
            Output("<!--");
            Output("body{background-color:white;font-family:"+FONT_FAMILY+";font-size:100%}");
            Output("h1 {color:black;font-family:" + FONT_FAMILY + ";font-size:100%;font-style:italic}");
            // Each span class matches one MODE in HTMLFormat: errors green, warnings blue, general
            // black, and the erri class red bold italic.
            Output(SPAN_TAG + "." + STYLE_ERROR + "{color:green;font-family:" + FONT_FAMILY + ";font-size:80%}");
            Output(SPAN_TAG + "." + STYLE_WARNING + "{color:blue;font-family:" + FONT_FAMILY + ";font-size:80%}");
            Output(SPAN_TAG + "." + STYLE_GENERAL + "{color:black;font-family:" + FONT_FAMILY + ";font-size:80%}");
            Output(SPAN_TAG + "." + STYLE_ERROR_ITALIC + "{color:red;font-family:" + FONT_FAMILY + ";font-size:80%;font-weight:bold;font-style:italic}");

            Output(".container {");
            Output("font-family:" + FONT_FAMILY + ";");
            Output("font-size:75%;");
            Output("margin:4px 0;");
            Output("}");
            Output(".container img { vertical-align:bottom; }");
            Output(".container span { font-weight:normal;}");

            // A section's inner div starts as off, so it is hidden; the script swaps the class to
            // on to show it indented and shaded.
            Output(".off { display:none;}");
            Output(".on {");
            Output("display:block;");
            Output("margin:10px 30px;");
            Output("text-align:justify;");
            Output("color:#003;");
            Output("background-color:#eef;");
            Output("}");

            Output("-->");
            Output("</style>");
        }

        private void StartBody()
        {
            Output("<body>");
        }

        private void EndBody()
        {
            Output("</body>");
        }

        private void EndDoc()
        {
            Output("</html>");
        }

        public override void OutputNewLine()
        {
            Output(HTMLReporter.NEWLINE_TAG);
        }

        public override void Output(MODE mode, string value)
        {
            // Every message passes through HTMLFormat and is then followed by a line break. For
            // modes outside the three styled ones, the italic text already ends in a break, so two
            // breaks follow it.
            base.Output(mode, HTMLFormat(mode, value));

            OutputNewLine();
        }

        public virtual string HTMLFormat(MODE mode, string value)
        {
            switch (mode)
            {
                case MODE.ERROR:
                    return HTMLFormatStyle(STYLE_ERROR, value);

                case MODE.WARNING:
                    return HTMLFormatStyle(STYLE_WARNING, value);

                case MODE.GENERAL:
                    return HTMLFormatStyle(STYLE_GENERAL, value);
            }

            // Any other mode is put in italics with the value unchanged, skipping ParseText, so
            // its line endings and double spaces are not converted.
            return Encapsulate( "<i>", value, "</i>" + NEWLINE_TAG);
        }

        public virtual string HTMLFormatStyle(string styleName, string txt)
        {
            // For example, HTMLFormatStyle("err", "x") gives <span class="err">x</span>.
            return HTMLFormat("<span class=", styleName, txt, "</span>");
        }

        private string HTMLFormat(string pre, string refStr, string txt, string post)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Encapsulate(pre, Quotes(refStr), ">"));
            // Passing true skips escaping, so any markup inside a message is rendered as HTML
            // rather than shown as text.
            sb.Append(ParseText(txt, true));
            sb.Append(post);

            return sb.ToString();
        }

        public virtual string HTMLHeading(string heading, string txt)
        {
            // For example, HTMLHeading(HEADING1_TAG, "Totals") gives <h1>Totals</h1>.
            return Build(heading, txt);
        }

        public string Quotes(string txt)
        {
            return Quotes(txt, QUOTE);
        }

        public string Quotes(string txt, string quote)
        {
            return Encapsulate(quote, txt, quote);
        }

        public string Encapsulate(string pre, string txt, string post)
        {
            return pre + txt + post;
        }

        public string Build(string tag, string txt)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Encapsulate("<", tag, ">"));
            sb.Append(txt);
            sb.Append(Encapsulate("</", tag, ">"));

            return sb.ToString();
        }

        /// <summary>
        /// With allow false, the characters &amp; &lt; &gt; and " become entities. Either way, CRLF
        /// becomes a break tag and double spaces are kept visible: "a\r\nb" gives "a&lt;br /&gt;b".
        /// A lone LF is left as it is.
        /// </summary>
        public string ParseText(string text, bool allow)
        {
            StringBuilder sb = new StringBuilder(text);

            // Escaped first, so that the tags and entities added below stay as they are.
            if (!allow)
            {
                sb.Replace("&", "&amp;");
                sb.Replace("<", "&lt;");
                sb.Replace(">", "&gt;");
                sb.Replace("\"", "&quot;");
            }

            sb.Replace("\r\n", NEWLINE_TAG);
            // Replacement runs left to right without overlap, so three spaces in "a   b" give "a
            // &nbsp; b", the leftover single space staying plain.
            sb.Replace("  ", " &nbsp;");

            return sb.ToString();
        }

        /// <summary>
        /// For id 3 this gives img3, div3 and an href of javascript:expandOrContract(3). The script
        /// finds elements by these ids, so each section on a page needs a distinct id.
        /// </summary>
        public string HTMLFormatDivisionSection(int id, string title, string content)
        {
            string picID = "img" + id;
            string picJS = "javascript:expandOrContract(" + id + ")";
            string divID = "div" + id;

            StringBuilder sb = new StringBuilder();

            sb.Append("<div class=" + Quotes("container") + ">\n");

            if (showGIFs)
            {
                // The image carries the same click handler as the title link, and it starts on the
                // plus picture because the inner div starts hidden.
                sb.Append("<img id=" + Quotes(picID) + " onclick=" + Quotes(picJS) + " src=" + Quotes(plusGIFStr) + "/>\n");
            }

            // Reuses the span builder's helper, so the title goes through ParseText while the href
            // is the quoted script call.
            sb.Append(HTMLFormat("<a href=", picJS, title, "</a>\n"));
            // The content is appended as given, without ParseText, so callers pass ready-made
            // HTML.
            sb.Append("<div id=" + Quotes(divID) + " class=" + Quotes("off") + ">\n");
            sb.Append(content);
            sb.Append("\n</div>\n");
            sb.Append("</div>\n");

            return sb.ToString();
        }

        /// <summary>
        /// Called from StartDoc, so the script is only written when header export is on.
        /// </summary>
        public void OutputJavaScript()
        {
            Output("<script language=\"JavaScript\" type=\"text/javascript\">");

            if (showGIFs)
            {
                switch (imageMode)
                {
                    case IMAGEMODE.USE_LOCAL_IMAGE_FILE:
                        break;

                    case IMAGEMODE.USE_EMBEDDED_IMAGE:
                        // The two image sources are stored once in script variables, so the toggle
                        // code below refers to them by name instead of repeating the long data
                        // strings.
                        Output("var minusGIF = " + Quotes(minusGIFStr) + ";");
                        Output("var plusGIF = " + Quotes(plusGIFStr) + ";");
                        break;
                }
            }
            
            Output("function expandOrContract(n) {");
            
            // all
            Output("dvs=document.getElementsByTagName('div');");
            // The element lists are gathered on every click, so sections added anywhere on the
            // page are covered.
            Output("ims=document.getElementsByTagName('img');");

            // get
            Output("info=document.getElementById('div'+n);");
            Output("pic=document.getElementById('img'+n);");

            //reset all
            Output("for(c=0; c<ims.length; c++) {");

            // First every image on the page is reset to plus; then only the clicked section's
            // image is changed below. When showGIFs is false, the loop body is empty.
            if (showGIFs)
            {
                switch (imageMode)
                {
                    case IMAGEMODE.USE_LOCAL_IMAGE_FILE:
                        Output("ims[c].src=" + Quotes(plusGIFStr, "\'") + ";");
                        break;

                    case IMAGEMODE.USE_EMBEDDED_IMAGE:
                        Output("ims[c].src=plusGIF;");
                        break;
                }
            }

            Output("}");
            
            // expand or contract section
            Output("if(info.className=='on') {");
            // A section whose class is on is hidden and given the plus image. Any other class,
            // including the initial off, is shown and given the minus image. Other open sections
            // stay open; only their images were reset above.
            Output("info.className='off';");

            if (showGIFs)
            {
                switch (imageMode)
                {
                    case IMAGEMODE.USE_LOCAL_IMAGE_FILE:
                        Output("pic.src=" + Quotes(plusGIFStr, "\'") + ";");
                        break;

                    case IMAGEMODE.USE_EMBEDDED_IMAGE:
                        Output("pic.src=plusGIF;");
                        break;
                }
            }

            Output("} else {");
            Output("info.className='on';");

            if (showGIFs)
            {
                switch (imageMode)
                {
                    case IMAGEMODE.USE_LOCAL_IMAGE_FILE:
                        Output("pic.src=" + Quotes(minusGIFStr, "\'") + ";");
                        break;

                    case IMAGEMODE.USE_EMBEDDED_IMAGE:
                        Output("pic.src=minusGIF;");
                        break;
                }
            }

            Output("}");
            
            Output("}");
            Output("</script>");
        }

        public override void CloseLogFile()
        {
            // Closing tags are written only when the opening ones were, keeping the page balanced.
            // They come before base.CloseLogFile so they are output ahead of the base's own close.
            if (exportHeaderAndFooter)
            {
                EndBody();
                EndDoc();
            }

            base.CloseLogFile();
        }
    }
}
