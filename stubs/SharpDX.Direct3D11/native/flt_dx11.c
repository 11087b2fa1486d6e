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

/* The Effects11 calls of the program's effect wrapper (flt_fx11_*): there is no Effects11 here,
 * so each hands its arguments to the managed effect stand-in (SharpDX.Direct3D11.FltFx11StandIn),
 * which registers one callback an entry point, in the order of the table below, and answers from
 * the effect's kept source. Without registration they fail or give nothing. */
enum
{
    FX_CREATE, FX_RELEASE, FX_TECHNIQUES_COUNT, FX_VARIABLES_COUNT, FX_PASS_COUNT, FX_VARIABLE_BY_INDEX,
    FX_TECHNIQUE_BY_INDEX, FX_PASS_BY_INDEX, FX_PASS_ANNOTATION_COUNT, FX_PASS_ANNOTATION_BY_INDEX,
    FX_VARIABLE_NAME, FX_TECHNIQUE_NAME, FX_PASS_NAME, FX_VARIABLE_SEMANTIC, FX_VARIABLE_TYPENAME,
    FX_VARIABLE_ANNOTATION_COUNT, FX_VARIABLE_ANNOTATION_BY_INDEX, FX_PASS_APPLY,
    FX_GET_BOOL, FX_GET_INT, FX_GET_UINT, FX_GET_FLOAT, FX_GET_STRING, FX_GET_FLOAT_VECTOR, FX_GET_MATRIX,
    FX_SET_BOOL, FX_SET_INT, FX_SET_UINT, FX_SET_FLOAT, FX_SET_FLOAT_VECTOR, FX_SET_MATRIX,
    FX_SET_SAMPLER, FX_SET_SHADER_VIEW, FX_SET_UNORDERED_VIEW, FX_PASS_SIGNATURE_SIZE, FX_COPY_SIGNATURE,
    FX_PASS_IS_COMPUTE, FX_COUNT
};

static void* fx11[FX_COUNT];

void flt_fx11_standin_register(void** callbacks, int32_t count)
{
    for (int32_t i = 0; i < count && i < FX_COUNT; i++) fx11[i] = callbacks[i];
}

#define FX_CALL(slot, type, fail, ...) (fx11[slot] ? ((type)fx11[slot])(__VA_ARGS__) : (fail))

typedef int32_t (*fx_create_fn)(void*, int32_t, int32_t, void*, void**);
typedef void (*fx_ptr_fn)(void*);
typedef int32_t (*fx_count_fn)(void*);
typedef void* (*fx_index_fn)(void*, int32_t);
typedef void* (*fx_ptr_ptr_fn)(void*);
typedef void (*fx_ptr2_fn)(void*, void*);
typedef int32_t (*fx_out_int_fn)(void*, int32_t*);
typedef int32_t (*fx_out_uint_fn)(void*, uint32_t*);
typedef int32_t (*fx_out_float_fn)(void*, float*);
typedef int32_t (*fx_out_ptr_fn)(void*, void**);
typedef int32_t (*fx_ptr2_result_fn)(void*, void*);
typedef int32_t (*fx_int_fn)(void*, int32_t);
typedef int32_t (*fx_uint_fn)(void*, uint32_t);
typedef int32_t (*fx_float_fn)(void*, float);

int32_t flt_fx11_create_effect(void* data, int32_t length, int32_t flags, void* device, void** effect)
{
    *effect = 0;
    return FX_CALL(FX_CREATE, fx_create_fn, E_FAIL, data, length, flags, device, effect);
}

void flt_fx11_release_effect(void* effect) { if (fx11[FX_RELEASE]) ((fx_ptr_fn)fx11[FX_RELEASE])(effect); }
int32_t flt_fx11_get_techniques_count(void* effect) { return FX_CALL(FX_TECHNIQUES_COUNT, fx_count_fn, 0, effect); }
int32_t flt_fx11_get_variables_count(void* effect) { return FX_CALL(FX_VARIABLES_COUNT, fx_count_fn, 0, effect); }
int32_t flt_fx11_get_pass_count(void* technique) { return FX_CALL(FX_PASS_COUNT, fx_count_fn, 0, technique); }
void* flt_fx11_get_variable_by_index(void* effect, int32_t index) { return FX_CALL(FX_VARIABLE_BY_INDEX, fx_index_fn, 0, effect, index); }
void* flt_fx11_get_technique_by_index(void* effect, int32_t index) { return FX_CALL(FX_TECHNIQUE_BY_INDEX, fx_index_fn, 0, effect, index); }
void* flt_fx11_get_pass_by_index(void* technique, int32_t index) { return FX_CALL(FX_PASS_BY_INDEX, fx_index_fn, 0, technique, index); }
int32_t flt_fx11_get_pass_annotation_count(void* pass) { return FX_CALL(FX_PASS_ANNOTATION_COUNT, fx_count_fn, 0, pass); }
void* flt_fx11_get_pass_annotation_by_index(void* pass, int32_t index) { return FX_CALL(FX_PASS_ANNOTATION_BY_INDEX, fx_index_fn, 0, pass, index); }
void* flt_fx11_get_variable_name(void* variable) { return FX_CALL(FX_VARIABLE_NAME, fx_ptr_ptr_fn, 0, variable); }
void* flt_fx11_get_technique_name(void* technique) { return FX_CALL(FX_TECHNIQUE_NAME, fx_ptr_ptr_fn, 0, technique); }
void* flt_fx11_get_pass_name(void* pass) { return FX_CALL(FX_PASS_NAME, fx_ptr_ptr_fn, 0, pass); }
void* flt_fx11_get_variable_semantic(void* variable) { return FX_CALL(FX_VARIABLE_SEMANTIC, fx_ptr_ptr_fn, 0, variable); }
void* flt_fx11_get_variable_typename(void* variable) { return FX_CALL(FX_VARIABLE_TYPENAME, fx_ptr_ptr_fn, 0, variable); }
int32_t flt_fx11_get_variable_annotation_count(void* variable) { return FX_CALL(FX_VARIABLE_ANNOTATION_COUNT, fx_count_fn, 0, variable); }
void* flt_fx11_get_variable_annotation_by_index(void* variable, int32_t index) { return FX_CALL(FX_VARIABLE_ANNOTATION_BY_INDEX, fx_index_fn, 0, variable, index); }
void flt_fx11_pass_apply(void* pass, void* context) { if (fx11[FX_PASS_APPLY]) ((fx_ptr2_fn)fx11[FX_PASS_APPLY])(pass, context); }
int32_t flt_fx11_variable_try_get_bool(void* variable, int32_t* result) { *result = 0; return FX_CALL(FX_GET_BOOL, fx_out_int_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_int(void* variable, int32_t* result) { *result = 0; return FX_CALL(FX_GET_INT, fx_out_int_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_uint(void* variable, uint32_t* result) { *result = 0; return FX_CALL(FX_GET_UINT, fx_out_uint_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_float(void* variable, float* result) { *result = 0; return FX_CALL(FX_GET_FLOAT, fx_out_float_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_string(void* variable, void** result) { *result = 0; return FX_CALL(FX_GET_STRING, fx_out_ptr_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_float_vector(void* variable, void* result) { return FX_CALL(FX_GET_FLOAT_VECTOR, fx_ptr2_result_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_get_matrix(void* variable, void* result) { return FX_CALL(FX_GET_MATRIX, fx_ptr2_result_fn, E_FAIL, variable, result); }
int32_t flt_fx11_variable_try_set_bool(void* variable, int32_t value) { return FX_CALL(FX_SET_BOOL, fx_int_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_int(void* variable, int32_t value) { return FX_CALL(FX_SET_INT, fx_int_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_uint(void* variable, uint32_t value) { return FX_CALL(FX_SET_UINT, fx_uint_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_float(void* variable, float value) { return FX_CALL(FX_SET_FLOAT, fx_float_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_float_vector(void* variable, void* value) { return FX_CALL(FX_SET_FLOAT_VECTOR, fx_ptr2_result_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_matrix(void* variable, void* value) { return FX_CALL(FX_SET_MATRIX, fx_ptr2_result_fn, E_FAIL, variable, value); }
int32_t flt_fx11_variable_try_set_sampler(void* variable, void* sampler) { return FX_CALL(FX_SET_SAMPLER, fx_ptr2_result_fn, E_FAIL, variable, sampler); }
int32_t flt_fx11_variable_try_set_shader_view(void* variable, void* view) { return FX_CALL(FX_SET_SHADER_VIEW, fx_ptr2_result_fn, E_FAIL, variable, view); }
int32_t flt_fx11_variable_try_set_unordered_view(void* variable, void* view) { return FX_CALL(FX_SET_UNORDERED_VIEW, fx_ptr2_result_fn, E_FAIL, variable, view); }
int32_t flt_fx11_get_pass_signature_size(void* pass) { return FX_CALL(FX_PASS_SIGNATURE_SIZE, fx_count_fn, 0, pass); }
void flt_fx11_copy_signature_data(void* pass, void* data) { if (fx11[FX_COPY_SIGNATURE]) ((fx_ptr2_fn)fx11[FX_COPY_SIGNATURE])(pass, data); }
int32_t flt_fx11_pass_is_compute(void* pass) { return FX_CALL(FX_PASS_IS_COMPUTE, fx_count_fn, 0, pass); }
