/*
 * Keeps a static table of sprite sheet layouts keyed by id. PopulateSlots fills it from an atlas,
 * FindSlot reads it, and MapDigitToSlot turns a number into an id from its tens digit.
 * PopulateSlots has to run before lookups return anything but the fallback, and running it again
 * replaces each entry under its key.
 */
using System.Collections.Generic;
using Gameplay;

namespace Game;

public static class SlotTable
{
    /// <summary>
    /// After population, ids 1 to 16 are each filled once; insertion order does not matter because
    /// access is only by key.
    /// </summary>
    private static readonly Dictionary<int, SlotData> slots = [];

    internal static void PopulateSlots(Atlas atlas)
    {
        // Ids 1 to 8 and 13 to 15 use 64-pixel frames drawn at 200; id 1 has eight frames and the
        // rest have six.
        slots[1] = new()
        {
            Texture = atlas.SlotSheet1(),
            FrameCount = 8,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[2] = new()
        {
            Texture = atlas.SlotSheet2(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[3] = new()
        {
            Texture = atlas.SlotSheet3(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[4] = new()
        {
            Texture = atlas.SlotSheet4(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[5] = new()
        {
            Texture = atlas.SlotSheet5(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[6] = new()
        {
            Texture = atlas.SlotSheet6(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[7] = new()
        {
            Texture = atlas.SlotSheet7(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[8] = new()
        {
            Texture = atlas.SlotSheet8(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[13] = new()
        {
            Texture = atlas.SlotSheet13(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[14] = new()
        {
            Texture = atlas.SlotSheet14(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        slots[15] = new()
        {
            Texture = atlas.SlotSheet15(),
            FrameCount = 6,
            FrameWidth = 64,
            FrameHeight = 64,
            DrawWidth = 200,
            DrawHeight = 200
        };
        // Ids 9 to 12 use larger 128-pixel frames and a draw size of 400.
        slots[9] = new()
        {
            Texture = atlas.SlotSheet9(),
            FrameCount = 6,
            FrameWidth = 128,
            FrameHeight = 128,
            DrawWidth = 400,
            DrawHeight = 400
        };
        slots[10] = new()
        {
            Texture = atlas.SlotSheet10(),
            FrameCount = 6,
            FrameWidth = 128,
            FrameHeight = 128,
            DrawWidth = 400,
            DrawHeight = 400
        };
        slots[11] = new()
        {
            Texture = atlas.SlotSheet11(),
            FrameCount = 6,
            FrameWidth = 128,
            FrameHeight = 128,
            DrawWidth = 400,
            DrawHeight = 400
        };
        slots[12] = new()
        {
            Texture = atlas.SlotSheet12(),
            FrameCount = 6,
            FrameWidth = 128,
            FrameHeight = 128,
            DrawWidth = 400,
            DrawHeight = 400
        };
        // Id 16 is the only entry with 100-pixel frames; it has eight frames and a draw size of
        // 400.
        slots[16] = new()
        {
            Texture = atlas.SlotSheet16(),
            FrameCount = 8,
            FrameWidth = 100,
            FrameHeight = 100,
            DrawWidth = 400,
            DrawHeight = 400
        };
    }

    /// <summary>
    /// An unregistered id, or any id before PopulateSlots has run, gets a SlotData from its
    /// parameterless constructor instead of an exception.
    /// </summary>
    public static SlotData FindSlot(int id)
    {
        return !slots.TryGetValue(id, out SlotData slot)
            ? new()
            : slot;
    }

    public static int MapDigitToSlot(int value)
    {
        // Integer division drops the ones digit and % 10 keeps the tens: 1234 gives 123 and then
        // 3, which maps to slot 13. A negative value can give a negative remainder, which falls to
        // the default slot 1.
        int digit = value / 10 % 10;
        // Every result is one of the 64-pixel entries drawn at 200; ids 5, 9 to 12 and 16 are
        // never returned.
        return digit switch
        {
            0 => 1,
            1 => 8,
            2 => 7,
            3 => 13,
            4 => 6,
            5 => 14,
            6 => 15,
            7 => 2,
            8 => 3,
            9 => 4,
            _ => 1
        };
    }
}
