/* Stand-in for flt.dx11.dll, the program's native Direct3D 11 helper (input layouts, resource
 * tables, constant buffer writes on native device and context pointers). There is no native
 * device here: each entry point hands its arguments to the managed device stand-in
 * (SharpDX.Direct3D11.FltDx11StandIn), which registers its callbacks when the first device is
 * made. Called entry points only. */
#include <stdint.h>

#define E_FAIL ((int32_t)0x80004005)

typedef int32_t (*try_create_input_layout_fn)(void*, void*, int32_t, void*, int32_t, void**);
typedef void (*write_cbuffer_fn)(void*, void*, void*, int32_t);
typedef void* (*map_cbuffer_fn)(void*, void*);
typedef void (*unmap_cbuffer_fn)(void*, void*);

static try_create_input_layout_fn create_input_layout;
static write_cbuffer_fn write_cbuffer;
static map_cbuffer_fn map_cbuffer;
static unmap_cbuffer_fn unmap_cbuffer;

void flt_dx11_standin_register(void* createInputLayout, void* writeCbuffer, void* mapCbuffer, void* unmapCbuffer)
{
    create_input_layout = (try_create_input_layout_fn)createInputLayout;
    write_cbuffer = (write_cbuffer_fn)writeCbuffer;
    map_cbuffer = (map_cbuffer_fn)mapCbuffer;
    unmap_cbuffer = (unmap_cbuffer_fn)unmapCbuffer;
}

int32_t flt_dx11_try_create_input_layout(void* device, void* elements, int32_t count, void* byteCode, int32_t byteCodeSize, void** result)
{
    *result = 0;
    return create_input_layout ? create_input_layout(device, elements, count, byteCode, byteCodeSize, result) : E_FAIL;
}

void flt_dx11_write_cbuffer_data(void* context, void* buffer, void* data, int32_t length)
{
    if (write_cbuffer) write_cbuffer(context, buffer, data, length);
}

void* flt_dx11_map_cbuffer_data(void* context, void* buffer)
{
    return map_cbuffer ? map_cbuffer(context, buffer) : 0;
}

void flt_dx11_unmap_cbuffer_data(void* context, void* buffer)
{
    if (unmap_cbuffer) unmap_cbuffer(context, buffer);
}

/* Binding resource tables and geometry views sets state only, which the stand-in device keeps
 * no trace of. */
void flt_dx11_attach_resource_table(void* context, void* table) { }
void flt_dx11_detach_resource_table(void* context, void* table) { }
void flt_dx11_attach_geometry_view(void* context, void* view) { }
