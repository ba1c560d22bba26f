/*
 * Status codes: STATUS_OK is zero and each other code is nonzero.
 */
using UnityEngine;

public enum EStatus
{
    STATUS_OK = 0,
    GENERIC_ERR = 1,

    e_ExitError_MissingData = -10000,

    e_741 = -741,
    e_371 = -371,

    
};
