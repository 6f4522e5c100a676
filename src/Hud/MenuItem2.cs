/*
 * Holds the data for one clickable menu entry: text, icon, callbacks, layout rectangles and a
 * style value. It maps that style to a duration and splits the body into lines, caching the split
 * until the body string changes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

class MenuItem2
{
    public string Heading;

    public string Body;

    public string Subtitle;

    public Texture2D Icon;

    public Action OnClick;

    public Action OnSecondary;

    public Action OnRelease;

    public Rectangle Bounds;

    public Rectangle HoverBounds;

    public Choice Style;

    public bool IsEnabled;

    public bool IsActive = true;

    public string Footer;

    private string cachedBody;

    private string[] cachedLines;

    public MenuItem2(string heading, string body, Texture2D icon, Action onClick, Choice style = Choice.First, bool isActive = true)
    {
        Heading = heading;
        Body = body;
        Icon = icon;
        OnClick = onClick;
        Style = style;
        IsActive = isActive;
    }

    /// <summary>
    /// Second gives 0.65, Third gives 0.4, and First or any other value falls back to 1.0.
    /// </summary>
    public double Duration
    {
        get
        {
            return Style switch
            {
                Choice.Second => 0.65,
                Choice.Third => 0.4,
                _ => 1.0,
            };
        }
    }

    public string[] Lines
    {
        get
        {
            // The cache is rebuilt when Body differs by value from the last split copy, so
            // assigning a new body is enough to refresh it. A null body yields a single empty
            // line, and "a\nb" yields two lines.
            if (cachedLines == null || cachedBody != Body)
            {
                cachedBody = Body;
                cachedLines = (Body ?? string.Empty).Split('\n');
            }
            return cachedLines;
        }
    }
}
