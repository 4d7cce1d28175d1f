/*
 * Gallery media kinds numbered from 1; IMAGE is 1 here but 2 in EntityMessageType_Id.
 */
using System.ComponentModel.DataAnnotations;

namespace PelviVia.app.shared.entities;

public enum EntityGallery_Type
{
    IMAGE = 1,
    VIDEO = 2,
    AUDIO = 3,
    DOCUMENT = 4,
}
