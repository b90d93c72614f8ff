/*
 * Platform hooks for writing downloaded track bytes locally and locating the database file.
 */
using System;
using Musik.Models;

namespace Musik.Services
{
    public interface ITelrovoPlateform
    {
        bool WriteBytesInLocalMusikFolder(ref Download download, Piste piste);

        String GetTelrovoMusikDatabasePath();
    }
}
